/*
 * Defines the entries of a debug menu, each named by a slash-separated path whose last segment is
 * shown as its name. The base item does nothing on draw, update or select. Labels draw fixed text,
 * value items show "name:value" and step a DebugValue with the debug left and right actions, and
 * function items run a callback when selected.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

public class DebugItem
{
	public DebugItem(string path)
	{
		m_Path = path;
	}

	public string Path { get { return m_Path; } }
	/// <summary>
	/// Takes the text after the last slash, so "Render/Shadows/Bias" gives "Bias". With no slash,
	/// LastIndexOf returns -1 and the whole path is used.
	/// </summary>
	public string Name { get { return m_Path.Substring(m_Path.LastIndexOf('/') + 1); } }

	public virtual void Draw(Vector2 topleft, Vector2 botright) { }
	public virtual void Update() { }
	public virtual void Select() { }

	private string m_Path;
}

public class DebugItemLabel : DebugItem
{
	private TALDEVANString m_Text;

	public DebugItemLabel(string txt, string path) : base(path)
	{
		m_Text = new TALDEVANString(txt);
	}

	public override void Draw(Vector2 topleft, Vector2 botright)
	{
		Text.AddText(m_Text, topleft.X, topleft.Y, Text.FontType.DEBUG, Color.White);
	}
}

public class DebugItemBasicValue : DebugItem
{
	private DebugValue m_Value;

	public DebugItemBasicValue(DebugValue val) : base(val.Path)
	{
		m_Value = val;
	}

	public override void Draw(Vector2 topleft, Vector2 botright)
	{
		TALDEVANString txt = Text.GetNewString(Name);
		txt.Append(":");
		txt.Append(m_Value.ToString());
		Text.AddText(txt, topleft.X, topleft.Y, Text.FontType.DEBUG, Color.White);
	}

	public override void Update()
	{
		// Left is checked first, so when both actions are down only Decrement runs.
		if (InputManager.IsActionDown(InputManager.eAction.DebugLeft))
		{
			m_Value.Decrement();
		}
		else if (InputManager.IsActionDown(InputManager.eAction.DebugRight))
		{
			m_Value.Increment();
		}
	}

	public override void Select()
	{
		m_Value.Select();
	}
}

public class DebugItemFunction : DebugItem
{
	public delegate void DebugFunction(DebugItem item);
	public static List<DebugItemFunction> s_NewDebugFunctions = new List<DebugItemFunction>();
	private DebugFunction m_Func;

	public DebugItemFunction(string path, DebugFunction func) : base(path)
	{
		m_Func = func;
		// Every function item adds itself to this static list when constructed, and nothing here
		// ever removes it.
		s_NewDebugFunctions.Add(this);
	}

	public override void Draw(Vector2 topleft, Vector2 botright)
	{
		Text.AddText(Text.GetNewString("<"+ Name +">"), topleft.X, topleft.Y, Text.FontType.DEBUG, Color.White);
	}

	public override void Update()
	{
	}

	public override void Select()
	{
		m_Func(this);
	}
}
