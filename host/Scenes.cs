// The scenes the engine would load from scene files, built in code: the game's real components on named,
// tagged objects with the inspector values the code reads. Shared by the start program and the tests.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>Scene names in build order, with their builders; prefabs by Resources path.</summary>
		public static void Register()
		{
			Engine.Scenes.Clear();
			Engine.Prefabs.Clear();
		}
	}
}
