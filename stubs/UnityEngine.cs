// Stand-in for the Unity engine, which hosts these scripts and is not part of this project.
namespace UnityEngine {

	public class MonoBehaviour {
	}

	public static class Debug {

		/// <summary>
		/// Writes the message as a line on standard output.
		/// </summary>
		public static void Log(object message)
		{
			System.Console.WriteLine(message);
		}
	}
}
