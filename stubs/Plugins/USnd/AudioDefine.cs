// Stand-in for the USnd audio library's AudioDefine (load ids and load status), written from the game's SoundEngine.
namespace USnd
{
	public class AudioDefine
	{
		public enum LOAD_XML_ID
		{
			INIT,
		}

		public enum LOAD_XML_STATUS
		{
			SUCCESS,
			FAILED,
		}
	}
}
