/*
 * Wraps a StringBuilder for display text that is rebuilt in place. Numbers are written digit by
 * digit through a static char buffer instead of ToString. Each Format overload first empties the
 * builder and then writes a fixed sequence of text and numbers: ints with at least one digit and
 * floats with two decimals. FormatTime and FormatScore build time and score text from the same
 * digit writer. Comparisons and Contains work on a string copy made by GetString.
 */
using System;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;

[Serializable()]
public class TALDEVANString
{
	/// <summary>
	/// With this as both capacity and maximum, an append past 256 characters throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	private const int		MAX_CAPACITY	= 256;

	public StringBuilder	m_StringBuilder;
	/// <summary>
	/// Shared by all instances; 16 slots hold the digits of any non-negative int, which has at most
	/// 10.
	/// </summary>
	static char[]			s_NumberBuffer	= new char[16];

	public TALDEVANString()
	{
		m_StringBuilder = new StringBuilder( MAX_CAPACITY, MAX_CAPACITY );
	}
	public TALDEVANString( string start_string )
	{
		// For this overload the second argument is only the starting capacity, not a maximum, so
		// the builder can grow past 256; the same holds for the copy constructor below.
		m_StringBuilder = new StringBuilder( start_string, MAX_CAPACITY );
	}
	public TALDEVANString( TALDEVANString start_string )
	{
		m_StringBuilder = new StringBuilder( start_string.GetString(), MAX_CAPACITY );
	}

	public bool			Equals( string other_string )
	{
		string us = GetString();
		// This is an ordinal, case-sensitive comparison; a null argument gives false.
		return us.Equals( other_string );
	}
	public bool			Equals( TALDEVANString other_string )
	{
		string us = GetString();
		string them = other_string.GetString();
		return us.Equals( them );
	}
	public bool			EqualsCaseInsensitive( string other_string )
	{
		string us = GetString();
		return String.Equals(us, other_string, StringComparison.OrdinalIgnoreCase);
	}
	public bool			EqualsCaseInsensitive( TALDEVANString other_string )
	{
		string us = GetString();
		string them = other_string.GetString();
		return String.Equals(us, them, StringComparison.OrdinalIgnoreCase);
	}
	public bool			Contains( string other_string )
	{
		string us = GetString();
		return us.Contains( other_string );
	}
	public bool			Contains( TALDEVANString other_string )
	{
		string us = GetString();
		string them = other_string.GetString();
		return us.Contains( them );
	}
	public void			Clear()
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
	}
	public void			Set( string text )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text );
	}
	public void			Set( TALDEVANString text )
	{
		Set( text.GetString() );
	}
	public void			Replace( string old_substring, string new_substring )
	{
		m_StringBuilder.Replace( old_substring, new_substring );
	}
	public int			Length()
	{
		return m_StringBuilder.Length;
	}
	public float		GetDrawLength( Text.FontType font )
	{
		return Text.MeasureString( font, this ).X;
	}
	public char			GetChar( int pos )
	{
		// Positions at or past the end return '\0' instead of throwing.
		if( pos < m_StringBuilder.Length )
		{
			return m_StringBuilder[pos];
		}
		return '\0';
	}
	public void			Truncate( int new_length )
	{
		// Truncate only shortens the text; a length at or above the current one leaves it as it
		// is.
		if( new_length < m_StringBuilder.Length )
		{
			m_StringBuilder.Remove( new_length, m_StringBuilder.Length - new_length );
		}
	}
	public void			Replace( char old_char, char new_char, int start_index, int count )
	{
		m_StringBuilder.Replace( old_char, new_char, start_index, count );
	}

	public void			Format( int number )
	{
		Clear();
		AppendNumber( number, 1 );
	}

	public void			Format( int number, string text )
	{
		Clear();
		AppendNumber( number, 1 );
		m_StringBuilder.Append( text );
	}

	public void			Format( string text1, string text2 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text1 );
		m_StringBuilder.Append( text2 );
	}

	/// <summary>
	/// Floats get two decimals and text is copied as given; for example, ("x ", 1.5, " y ", 2, "")
	/// gives "x 1.50 y 2.00".
	/// </summary>
	public void			Format( string text1, float param1, string text2, float param2, string text3 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text1 );
		AppendNumber( param1, 2 );
		m_StringBuilder.Append( text2 );
		AppendNumber( param2, 2 );
		m_StringBuilder.Append( text3 );
	}

	public void			Format( string text1, int param1, string text2, int param2 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text1 );
		AppendNumber( param1, 1 );
		m_StringBuilder.Append( text2 );
		AppendNumber( param2, 1 );
	}
	public void			Format( string text1, float param1, string text2, int param2 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text1 );
		AppendNumber( param1, 2 );
		m_StringBuilder.Append( text2 );
		AppendNumber( param2, 1 );
	}
	public void			Format( string text1, float param1, string text2 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text1 );
		AppendNumber( param1, 2 );
		m_StringBuilder.Append( text2 );
	}
	public void			Format( string text1, float param1, string text2, int param2, string text3 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text1 );
		AppendNumber( param1, 2 );
		m_StringBuilder.Append( text2 );
		AppendNumber( param2, 1 );
		m_StringBuilder.Append( text3 );
	}
	public void			Format( int param1, string text1, int param2 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		AppendNumber( param1, 1 );
		m_StringBuilder.Append( text1 );
		AppendNumber( param2, 1 );
	}
	public void			Format( float param1, string text1, float param2 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		AppendNumber( param1, 2 );
		m_StringBuilder.Append( text1 );
		AppendNumber( param2, 2 );
	}
	public void			Format( string text1, int param1 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text1 );
		AppendNumber( param1, 1 );
	}
	public void			Format( string text1, string text2, int param1 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		m_StringBuilder.Append( text1 );
		m_StringBuilder.Append( text2 );
		AppendNumber( param1, 1 );
	}
	public void			Format( int param1, string text1, int param2, string text2 )
	{
		m_StringBuilder.Remove( 0, m_StringBuilder.Length );
		AppendNumber( param1, 1 );
		m_StringBuilder.Append( text1 );
		AppendNumber( param2, 1 );
		m_StringBuilder.Append( text2 );
	}

	public void			FormatTime( float time )
	{
		Clear();
		// For example, 3725 seconds gives hours 1, minutes 62 - 60 = 2, seconds 3725 - 120 - 3600
		// = 5, written "1h02m05s"; 75 gives "1m15s" and 42 gives "42s".
		int hours = (int)( time / 3600.0f );
		int minutes = (int)( time / 60.0f - hours * 60.0f );
		int seconds = (int)( time - minutes * 60.0f - hours * 3600.0f );
		if( hours > 0 )
		{
			AppendNumber( hours, 1 );
			Append( "h" );
			// Minutes and seconds after a larger unit are padded to two digits.
			AppendNumber( minutes, 2 );
			Append( "m" );
			AppendNumber( seconds, 2 );
			Append( "s" );
		}
		else if( minutes > 0 )
		{
			AppendNumber( minutes, 1 );
			Append( "m" );
			AppendNumber( seconds, 2 );
			Append( "s" );
		}
		else
		{
			AppendNumber( seconds, 1 );
			Append( "s" );
		}
	}

	public void	FormatScore( int score )
	{
		Clear();
		// For example, 12,345,678 splits into 12, 345 and 678; the lower groups are padded to
		// three digits, so 5007 gives "5,007". The modulo keeps only the millions group, so digits
		// from a billion up are not written.
		int millions = (score % 1000000000) / 1000000;
		int thousands = (score % 1000000) / 1000;
		int hundreds = score % 1000;
		if( millions > 0 )
		{
			AppendNumber( millions, 1 );
			Append( "," );
			AppendNumber( thousands, 3 );
			Append( "," );
			AppendNumber( hundreds, 3 );
		}
		else if( thousands > 0 )
		{
			AppendNumber( thousands, 1 );
			Append( "," );
			AppendNumber( hundreds, 3 );
		}
		else
		{
			AppendNumber( hundreds, 1 );
		}
	}

	public void FormatDateTime( DateTime date_time )
	{
		Clear();
		// Set already empties the builder; the date uses the current culture's short format.
		Set( date_time.ToShortDateString() );
	}

	public void			Append( TALDEVANString text )
	{
		m_StringBuilder.Append( text.GetString() );
	}
	public void			Append( string text )
	{
		m_StringBuilder.Append( text );
	}
	public void			Append( float number )
	{
		AppendNumber( number, 2 );
	}
	public void			Append( int number )
	{
		AppendNumber( number, 1 );
	}
	public void			AppendNumber( int number, int minDigits ) 
	{
		if( number < 0 )
		{
			// The sign is written first and the number made positive, so the loop below only sees
			// digits 0 to 9.
			m_StringBuilder.Append( '-' );
			number = -number;
		}

		int length = 0;

		do
		{
			int digit = number % 10;
			// Digits fill the buffer from least significant, and the loop runs until the number is
			// used up and minDigits is reached; 7 with minDigits 3 fills '7', '0', '0'.
			s_NumberBuffer[ length ] = (char)( '0' + digit );
			number = number / 10;

			length++;
		}
		while( number > 0 || length < minDigits );

		length--;

		// The buffer is read backwards so the most significant digit comes first, turning '7',
		// '0', '0' into "007".
		while( length >= 0 ) 
		{
			m_StringBuilder.Append( s_NumberBuffer[ length ] );
			length--;
		}
	}

	/// <summary>
	/// For example, 3.14159 with 2 decimal points writes "3", then ".", then 14.159 truncated to
	/// "14". The fraction is padded, so 0.05 gives "0.05" and 3.0 gives "3.00".
	/// </summary>
	public void			AppendNumber( float number, int decimal_points ) 
	{
		// A number between -1 and 0 has an integer part of 0, which carries no sign of its own.
		if( number < 0f && (int)number == 0 )
		{
			// For example, -0.5 writes "-" here, then "0" from the integer part, then ".50".
			m_StringBuilder.Append( '-' );
		}

		// Write out integer part
		AppendNumber( (int)number, 1 );

		// Write out fractional part
		if( decimal_points > 0 )
		{
			m_StringBuilder.Append( "." );

			float fractional;
			if( number >= 0f )
			{
				// Floor for positive numbers and Ceiling for negative ones both cut toward zero,
				// so -2.75 leaves a fraction of -0.75, which Abs turns into 75 and the output
				// reads "-2.75".
				fractional = number - (float)Math.Floor( number );
			}
			else
			{
				fractional = number - (float)Math.Ceiling( number );
			}
			fractional *= (float)Math.Pow( 10.0, decimal_points );
			fractional = Math.Abs( fractional );

			// Padding to decimal_points digits keeps leading zeros in the fraction, such as "05"
			// for 0.05.
			AppendNumber( (int)fractional, decimal_points );
		}
	}

	public string		GetString()
	{
		return m_StringBuilder.ToString();
	}
	public StringBuilder GetStringBuilder()
	{
		// This is the live builder, so any edit made through it changes this instance.
		return m_StringBuilder;
	}
}
