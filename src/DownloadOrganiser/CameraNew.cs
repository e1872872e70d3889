using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DownloadOrganiser
{
	/// <summary>
	/// The mesh viewer's camera: where the model sits and turns, where the eye looks from, the lens,
	/// and how many pixels of mouse movement make one unit of turning, moving or scaling. The
	/// defaults show a model about one unit in size, centred at the origin, in front of the eye.
	/// </summary>
	public class CameraNew
	{
		private Device device;

		public Vector3 ObjectCenter = new Vector3(0.0f, 0.0f, 0.0f);
		public float Scale = 1.0f;
		public float AngelX = 0.0f;
		public float AngelY = 0.0f;
		public float AngelZ = 0.0f;
		public float X = 0.0f;
		public float Y = 0.0f;
		public float Z = 0.0f;

		public Vector3 CameraPosition = new Vector3(0.0f, 0.0f, -3.0f);
		public Vector3 CameraTarget = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 CameraUpVector = new Vector3(0.0f, 1.0f, 0.0f);

		public float FoV = (float)Math.PI / 4.0f;
		public float AspectRatio = 1.0f;
		public float Aspect = 1.0f;
		public float NearPlane = 0.1f;
		public float FarPlane = 10.0f;

		public float InputRotationScale = 100.0f;
		public float InputTranslationScale = 200.0f;
		public float InputScaleScale = 200.0f;

		public CameraNew(Device device)
		{
			this.device = device;
		}
	}
}
