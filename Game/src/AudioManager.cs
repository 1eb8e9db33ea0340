/*
 * Wraps one XACT audio engine, its sound bank and two wave banks in static state. Init loads them,
 * Update must be called regularly to keep the engine running, and the play methods fetch cues by
 * name from the sound bank. If loading fails, every field is left null and each method that needs
 * the engine returns at once, so the game runs silent rather than crashing. Ambient and music cues
 * are kept so they can be stopped later, but sound effects are started and not kept.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

public class AudioManager
{
	private static AudioEngine s_Engine;
	private static SoundBank   s_SoundBank;
	
	private static WaveBank    s_AmbientWaveBank;
	private static WaveBank    s_SFXWaveBank;
	private static Cue         s_AmbientCue;
	private static Cue         s_MusicCue;
	
	/// <summary>
	/// Private so the class is used only through its static members.
	/// </summary>
	private AudioManager()
	{
	}
	
	public static void Init()
	{
		string platform_name = "Xbox";
		string data_path     = "Content\\AudioData\\";
		
		try
		{
			TALDEVANLogger.Log(LogType.Info, "Creating audio engine");
			s_Engine         = new AudioEngine(data_path + platform_name + "\\Audio.xgs");
			TALDEVANLogger.Log(LogType.Info, "Creating sound banks");
			s_SoundBank      = new SoundBank(s_Engine, data_path + platform_name + "\\SoundBank.xsb");
			// The extra arguments open Ambient.xwb as a streaming wave bank with offset 0 and
			// packet size 48, unlike the SFX bank on the next line.
			s_AmbientWaveBank    = new WaveBank(s_Engine, data_path + platform_name + "\\Ambient.xwb", 0, 48);
			s_SFXWaveBank    = new WaveBank(s_Engine, data_path + platform_name + "\\SFX.xwb");
			TALDEVANLogger.Log(LogType.Info, "Audio initialisation successful");
		}
		catch(Exception except)
		{
			TALDEVANLogger.Log(LogType.Error, "Failed to initialise audio: '" + except.Message + "'");
			// A partial load is discarded as a whole, so the single s_Engine null check in the
			// other methods covers the entire set.
			s_Engine = null;
			s_SoundBank = null;
			s_AmbientWaveBank = null;
			s_SFXWaveBank = null;
		}

		if(s_Engine != null)
		{
			s_Engine.Update();
		}
	}
	
	public static void ClearAmbient()
	{
		if(s_AmbientCue != null)
		{
			s_AmbientCue.Stop(AudioStopOptions.Immediate);        
			s_AmbientCue = null;
		}
	}
	
	public static void SetAmbient(string cue_name)
	{
		if(s_Engine == null)
		{
			return;
		}
		
		// Only one ambient cue is held at a time, and the old one is cut off immediately before
		// the new one starts.
		if(s_AmbientCue != null)
		{
			s_AmbientCue.Stop(AudioStopOptions.Immediate);        
			s_AmbientCue = null;
		}
		
		s_AmbientCue = s_SoundBank.GetCue(cue_name);
		
		s_AmbientCue.Play();

	}
	
	public static void ClearMusic()
	{
		if(s_MusicCue != null)
		{
			s_MusicCue.Stop(AudioStopOptions.Immediate);        
			s_MusicCue = null;
		}
	}
	
	public static bool IsMusicPlaying()
	{
		// A cue that is still preparing counts as playing, so a call made right after SetMusic
		// already reports true.
		return (s_MusicCue != null) && ((s_MusicCue.IsPlaying) || (s_MusicCue.IsPreparing));
	}
	
	public static void SetMusic(string cue_name)
	{
		if(s_Engine == null)
		{
			return;
		}
		
		s_MusicCue = s_SoundBank.GetCue(cue_name);
		s_MusicCue.Play();
	}
	
	public static void SetMusicVolume(float volume)
	{
		if(s_Engine == null)
		{
			return;
		}
		
		AudioCategory music_cat = s_Engine.GetCategory("Music");
		music_cat.SetVolume(volume);
	}
	
	public static void PlaySoundEffect(string cue_name)
	{
		if(s_Engine == null)
		{
			return;
		}
		
		Cue sound_cue = s_SoundBank.GetCue(cue_name);
		sound_cue.Play();
	}
	
	public static void PlaySoundEffect(string cue_name, Vector3 pos, Vector3 velocity)
	{
		if(s_Engine == null)
		{
			return;
		}
		
		Cue sound_cue = s_SoundBank.GetCue(cue_name);
		
		Camera camera = CameraManager.GetCurrentCamera();
		
		// The listener takes the current camera's position and orientation with zero velocity, so
		// any Doppler shift comes from the emitter velocity alone. The emitter borrows the camera
		// orientation too.
		AudioListener listener = new AudioListener();
		listener.Position = camera.GetPosition();
		listener.Up = camera.GetTransform().Up;
		listener.Forward = camera.GetTransform().Forward;
		listener.Velocity = Vector3.Zero;
		AudioEmitter emitter = new AudioEmitter();
		emitter.Position = pos;
		emitter.Up = camera.GetTransform().Up;
		emitter.Forward = camera.GetTransform().Forward;
		emitter.Velocity = velocity;
		
		// Apply3D is called before Play so the cue starts already positioned.
		sound_cue.Apply3D(listener, emitter);
		sound_cue.Play();
	}
	
	public static void Update()
	{
		if(s_Engine != null)
		{
			s_Engine.Update();
		}
	}
}
