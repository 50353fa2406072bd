using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs Server as the engine does: Start once, then Update every frame, about 60 a second, until
/// the process is stopped. An exception from a frame is logged and the next frame goes on.
/// </summary>
public static class Program {

	public static void Main()
	{
		Server server = new Server();
		typeof(Server).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(server, null);
		MethodInfo update = typeof(Server).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);
		while(true)
		{
			try
			{
				update.Invoke(server, null);
			}
			catch(TargetInvocationException exception)
			{
				Debug.Log(exception.InnerException);
			}
			Thread.Sleep(1000 / 60);
		}
	}
}
