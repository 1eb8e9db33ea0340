/*
 * Manages floating in-world feedback, such as damage, healing and experience numbers and alert
 * icons, recycling elements through two pools. Each Add method takes an element from a pool,
 * places it with an upward velocity, sets its look and starts its fade-in before adding it to an
 * active list. Update advances every active element and hands it back to its pool once it reports
 * dead, and Draw renders whatever is still active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwampLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

/// <summary>
/// An in world GUI component and its elements
/// </summary>
public class Gui3DComponent : GuiComponent
{
	/// <summary>
	/// Each pool and list starts with room for 32 elements. The list holds only elements taken from
	/// the pool and not yet returned.
	/// </summary>
	Pool<Gui3DElementText> 	  		  m_TextElementPool;
	List<Gui3DElementText> 	  		  m_ActiveTextElements;
	
	Pool<Gui3DElementIcon> 	  		  m_IconElementPool;
	List<Gui3DElementIcon> 	  		  m_ActiveIconElements;
	
	/// <summary>
	/// Shared by every instance and loaded only by the first LoadContent call that finds it null.
	/// </summary>
	private static Texture2D		  s_AlertIcon;
	
	public Gui3DComponent()
	{
		m_TextElementPool 	 = new Pool<Gui3DElementText>(32);
		m_ActiveTextElements = new List<Gui3DElementText>(32);
		
		m_IconElementPool 	  = new Pool<Gui3DElementIcon>(32);
		m_ActiveIconElements  = new List<Gui3DElementIcon>(32);
	}
	
	public virtual void AddDamageText(Vector3 position, float damage)
	{
		TALDEVANString text = Text.GetNewString();
		text.Append("-");
		text.AppendNumber(damage, 0);
		Pool<Gui3DElementText>.PoolItem item = m_TextElementPool.Get();
		Gui3DElementText text_ent = item.Item;
		// Every element is given the same velocity, 0.6 on the Y axis only.
		text_ent.Set(position, new Vector3(0.0f, 0.6f, 0.0f), text);
		
		text_ent.SetColour(new Color(200, 50, 50), Color.Black);
		// TransIn must follow Set, because Set leaves the element in a state that IsDead treats as
		// finished, and the next Update would cull it.
		text_ent.TransIn();
		m_ActiveTextElements.Add(text_ent);
	}
	
	public virtual void AddHealText(Vector3 position, float healing)
	{
		TALDEVANString text = Text.GetNewString();
		text.Append("+");
		text.AppendNumber(healing, 0);
		Pool<Gui3DElementText>.PoolItem item = m_TextElementPool.Get();
		Gui3DElementText text_ent = item.Item;
		text_ent.Set(position, new Vector3(0.0f, 0.6f, 0.0f), text);
		
		text_ent.SetColour(new Color(50, 200, 50), Color.Black);
		text_ent.TransIn();
		m_ActiveTextElements.Add(text_ent);
	}
	
	public virtual void AddExperienceText(Vector3 position, int exp)
	{
		TALDEVANString text = Text.GetNewString();
		text.Append("+");
		text.AppendNumber(exp, 1);
		text.Append(" EXP");
		Pool<Gui3DElementText>.PoolItem item = m_TextElementPool.Get();
		Gui3DElementText text_ent = item.Item;
		text_ent.Set(position, new Vector3(0.0f, 0.6f, 0.0f), text);
		
		text_ent.SetColour(new Color(200, 200, 200), Color.Black);
		text_ent.TransIn();
		m_ActiveTextElements.Add(text_ent);
	}
	
	public virtual void AddAlertIcon(Vector3 position)
	{
		Pool<Gui3DElementIcon>.PoolItem item = m_IconElementPool.Get();
		Gui3DElementIcon text_ent = item.Item;
		text_ent.Set(position, new Vector3(0.0f, 0.6f, 0.0f), s_AlertIcon);
		
		text_ent.TransIn();
		m_ActiveIconElements.Add(text_ent);
	}
	
	public override void LoadContent(ContentManager content)
	{
		base.LoadContent(content);
		
		if(s_AlertIcon == null)
		{
			s_AlertIcon = content.Load<Texture2D>("Textures\\alert");
		}
	}
	
	public override void Update()
	{
		base.Update();
		
		// The index advances only when nothing is removed, because RemoveAt shifts the next
		// element into slot i. With three elements and the first dead, for example, the second is
		// checked next at index 0.
		int i = 0;
		while(i < m_ActiveTextElements.Count)
		{
			Gui3DElementText text_elem = m_ActiveTextElements[i];
			text_elem.Update();
			if(text_elem.IsDead())
			{
				m_TextElementPool.Return(text_elem);
				m_ActiveTextElements.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
		
		i = 0;
		while(i < m_ActiveIconElements.Count)
		{
			Gui3DElementIcon icon_elem = m_ActiveIconElements[i];
			icon_elem.Update();
			if(icon_elem.IsDead())
			{
				m_IconElementPool.Return(icon_elem);
				m_ActiveIconElements.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}
	
	public override void Draw()
	{
		base.Draw();
		
		foreach(Gui3DElementText elem in m_ActiveTextElements)
		{
			elem.Draw();
		}
		
		foreach(Gui3DElementIcon elem in m_ActiveIconElements)
		{
			elem.Draw();
		}
	}
}
