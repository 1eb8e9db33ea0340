/*
 * Defines the XML-serialized data for one conversation: an ordered list of dialogue lines, each
 * with a speaker, display name, text, jump target, end flag, wait time, fade type, plot-point
 * decision and optional choices. CreateFromFile reads Content/Conversations/<name>.xml under the
 * title location with XmlSerializer and then turns "(NL)" markers in each line's text into
 * newlines. DoesConversationExist builds the same path, so a caller can check for the file before
 * loading it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

#region DialogueLineDef

[Serializable()]
public class DialogueOption
{
	/// <summary>
	/// Text shown for the choice; m_JumpId names the line to go to when it is picked.
	/// </summary>
	public string		m_ShortDescription;
	public string		m_JumpId;

	public DialogueOption()
	{
		m_ShortDescription	= "";
		m_JumpId			= "";
	}
}

[Serializable()]
public class DialogueLineDef
{
	public DialogueLineDef()
	{
		m_Id						= "";
		m_Speaker					= "";
		m_SpeakerName				= "";
		m_Line						= "";
		m_JumpId					= "";
		m_EndOfConversation			= false;
		m_WaitTime					= 0.0f;
		m_Fade						= FadeType.None;
		m_PlotPointDecision			= "";
		m_Options					= new List<DialogueOption>();
	}
	/// <summary>
	/// This constructor leaves m_Options unset, which is why HasOptions tests for null before it
	/// counts.
	/// </summary>
	public DialogueLineDef( string id, string speaker, string speakername, string line, string jump_id, bool end_of_conversation, float wait_time, FadeType fade_type  )
	{
		m_Id						= id;
		m_Speaker					= speaker;
		m_SpeakerName				= speakername;
		m_Line						= line;
		m_JumpId					= jump_id;
		m_EndOfConversation			= end_of_conversation;
		m_WaitTime					= wait_time;
		m_Fade						= fade_type;
		m_PlotPointDecision			= "";
	}

	public bool								HasOptions()				{ return m_Options != null && m_Options.Count > 0; }
	/// <summary>
	/// Descriptions are returned in list order, so index i of the result matches m_Options[i].
	/// </summary>
	public List<string>						GetOptionDescriptions()		{ List<string> result = new List<string>(); foreach( DialogueOption option in m_Options ) { result.Add( option.m_ShortDescription ); } return result; }
	public string							GetPlotPoint()				{ return m_PlotPointDecision; }

	public string							m_Id;			// For Debugging
	public string							m_Speaker;
	public string							m_SpeakerName;	// display name, could be different from m_Speaker
	public string							m_Line;			// This is the text for the line (may not actually be a line)
	public string							m_JumpId;		// This is the id of the line we have to less to
	public bool								m_EndOfConversation;
	public float							m_WaitTime;
										
	public enum FadeType
	{
		None,
		Up,
		Down,
	}
	public FadeType							m_Fade;
	public string							m_PlotPointDecision;

	/// <summary>
	/// Keeps the XML element name equal to the field name, so saved files match this field.
	/// </summary>
	[XmlArray("m_Options")]
	public List<DialogueOption>				m_Options;
}
#endregion DialogueLineDef

public class ConversationDef
{
	public ConversationDef()
	{
		m_Lines = new List<DialogueLineDef>();
	}

	public void ConvertNewlines()
	{
		foreach( DialogueLineDef dialogueLine in m_Lines )
		{
			// For example, "Wait(NL)Listen" is stored as "Wait", a newline, then "Listen".
			dialogueLine.m_Line = dialogueLine.m_Line.Replace( "(NL)", "\n" );
		}
	}

	public static bool DoesConversationExist( string filename )
	{
		string full_filename = Path.Combine( Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation,
											 CONVERSATION_PATH + filename + ".xml" );
		return File.Exists( full_filename );
	}

	public static ConversationDef CreateFromFile( string filename )
	{
		string full_filename = Path.Combine( Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation,
											 CONVERSATION_PATH + filename + ".xml" );
		FileStream fileHandle = File.OpenRead( full_filename );
		XmlSerializer serializer = new XmlSerializer( typeof( ConversationDef ));
		ConversationDef level = (ConversationDef) serializer.Deserialize( fileHandle );
		fileHandle.Close();
		// The newline conversion runs after deserializing, so a loaded conversation holds real
		// newlines and never "(NL)".
		level.ConvertNewlines();
		return level;
	}

	[XmlArray("m_Lines")]
	public		List<DialogueLineDef>	m_Lines;

	static private string CONVERSATION_PATH = @"Content/Conversations/";
}
