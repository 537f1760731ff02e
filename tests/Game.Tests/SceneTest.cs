using System;
using System.IO;
using Briteto;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays on a fresh engine: its own PlayerPrefs file and the player's first scene.
public abstract class SceneTest : IDisposable
{
	readonly string m_prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");

	protected SceneTest(bool buildScene = true)
	{
		ResetEngine();
		Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		PlayerPrefs.FilePath = m_prefs;
		if (buildScene)
		{
			// Seeded before the scene, whose managers draw from Random in their first frames.
			UnityEngine.Random.InitState(1);
			Scene.Build(null);
			Engine.RunFrames(2);
		}
	}

	public virtual void Dispose()
	{
		ResetEngine();
		File.Delete(m_prefs);
	}

	// A fresh engine, no requests waiting: the device started again.
	protected static void ResetEngine()
	{
		Engine.Reset();
		Web.QueryQueue.Clear();
	}

	// Frames until done() holds, for at most maxSeconds of game time.
	protected static bool RunUntil(Func<bool> done, float maxSeconds = 10f)
	{
		float start = Time.unscaledTime;
		while (!done())
		{
			if (Time.unscaledTime - start > maxSeconds)
				return false;
			Engine.Step();
		}
		return true;
	}

	// A map node clicked, then the inspect popup's Start: the prebattle of that battle.
	protected static void Accept(int node)
	{
		Program.Click("ScreenMap/Nodes/Node_" + node);
		Program.Click("uiBattleInspect/Content/Button_Start");
		Engine.RunSeconds(1);
	}

	// A drag between the centres of two board cells: cell (r, c) is on screen at (388 + 72c, 612 - 72r)
	// (world (-3.5 + c, 3.5 - r) through the battle's camera, 72 px a unit).
	protected static void DragCells(int r1, int c1, int r2, int c2)
	{
		Program.Drag(388 + 72 * c1, 612 - 72 * r1, 388 + 72 * c2, 612 - 72 * r2);
	}
}

// A scene built against the server stand-in on a free loopback port, as the player's `--server URL` joins it.
public abstract class OnlineSceneTest : SceneTest
{
	protected GameServer.Server m_server = GameServer.Server.Start(0);

	protected OnlineSceneTest() : base(false) { }

	public override void Dispose()
	{
		base.Dispose();
		m_server.Dispose();
	}

	protected static void Join(string url)
	{
		Scene.Build(url);
		Engine.RunFrames(2);
	}

	protected static bool Online()
	{
		return NetworkManager.Instance.network == Network.Online && User.Instance.Loggedin;
	}
}
