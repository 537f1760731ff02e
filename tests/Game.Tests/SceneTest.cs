using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays on a fresh engine: its own PlayerPrefs file and the player's first scene.
public abstract class SceneTest : IDisposable
{
	readonly string m_prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");

	protected SceneTest(bool buildScene = true)
	{
		Engine.Reset();
		Web.QueryQueue.Clear();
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
		Engine.Reset();
		Web.QueryQueue.Clear();
		File.Delete(m_prefs);
	}
}
