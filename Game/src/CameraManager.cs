/*
 * Owns one instance of each camera type plus a reference to the active one. Init builds them and
 * pushes the graphics aspect ratio to all of them, while Update and Draw forward only to the
 * active camera. Init must run before SetAspectRatio or SetCurrentCamera, since both use the
 * cameras it creates.
 */
using SwampLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

public class CameraManager
{
	private static Camera			s_CurrentCamera;
	
	//cameras
	public static GridCamera      s_GridCamera;
	public static FlyCamera       s_FlyCamera;
	public static CombatCamera    s_CombatCamera;
	public static StaticCamera    s_StaticCamera;
	public static TweeningCamera  s_TweeningCamera;

	private CameraManager()
	{
	}

	public static void Init()
	{
		s_GridCamera      = new GridCamera();
		s_FlyCamera       = new FlyCamera();
		// Fly, static and tweening cameras start at (0, 2, 2), while grid and combat cameras keep
		// their own starting state.
		s_FlyCamera.SetPosition(new Vector3(0.0f, 2.0f, 2.0f));
		s_CombatCamera    = new CombatCamera();
		s_StaticCamera    = new StaticCamera();
		s_StaticCamera.SetPosition(new Vector3(0.0f, 2.0f, 2.0f));
		s_TweeningCamera  = new TweeningCamera();
		s_TweeningCamera.SetPosition(new Vector3(0.0f, 2.0f, 2.0f));
		
		SetAspectRatio();
	}
	
	public static void SetAspectRatio()
	{
		float aspect_ratio = GraphicsManager.GetAspectRatio();
		SetAspectRatio(aspect_ratio);
	}
	
	public static void SetAspectRatio(float aspect_ratio)
	{
		s_GridCamera.SetAspectRatio(aspect_ratio);
		s_FlyCamera.SetAspectRatio(aspect_ratio);
		s_CombatCamera.SetAspectRatio(aspect_ratio);
		s_StaticCamera.SetAspectRatio(aspect_ratio);
		s_TweeningCamera.SetAspectRatio(aspect_ratio);
	}
	
	public static void Update()
	{
		// Start and End bracket the update so it is timed as one profiler section.
		Profiler.Start("CameraManagerUpdate");
		
		if(s_CurrentCamera != null)
		{
			s_CurrentCamera.Update();
		}
		
		Profiler.End();
	}
	
	public static void Draw()
	{
		if(s_CurrentCamera != null)
		{
			s_CurrentCamera.Draw();
		}
	}
	
	public static void SetCurrentCamera(Camera camera)
	{
		s_CurrentCamera = camera;
		// The new camera is updated at once so its state is current before the next draw, and a
		// null camera throws here.
		s_CurrentCamera.Update();
	}
	
    public static Camera GetCurrentCamera()
	{
		return s_CurrentCamera;
	}
}
