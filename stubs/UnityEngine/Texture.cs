// Stand-in for UnityEngine.Texture (Unity 4): the base of the texture assets; holds its size.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int texWidth, texHeight;

		public virtual int width
		{
			get { return texWidth; }
			set { texWidth = value; }
		}

		public virtual int height
		{
			get { return texHeight; }
			set { texHeight = value; }
		}
	}
}
