// The lava block prefab (LavaBlock): glowing core lights, the hard block it turns into when the hourglass
// ends, its flow animations; solid, on the LavaBlock layer, tagged lava.
using UnityEngine;
using static Host.Build;

namespace Host
{
	static class LavaPrefab
	{
		public static GameObject Build()
		{
			GameObject lava = Obj("Lava Block", tag: "lava", layer: LayerMask.NameToLayer("LavaBlock"));
			Show(lava, "lava_0");
			Box(lava, 0.16f, 0.16f);
			Animator(lava).State("flow_A", 0.8f, null, true).State("flow_B", 0.8f, null, true);
			GameObject core = Obj("CoreLight", lava), core2 = Obj("CoreLight2", lava), hard = Obj("HardBlock", lava);
			Show(core, "lava_core", new Color(1f, 0.6f, 0.2f, 0.8f));
			Show(core2, "lava_core2", new Color(1f, 0.8f, 0.3f, 0.6f));
			Show(hard, "lava_hard", new Color(1f, 1f, 1f, 0f));
			hard.SetActive(false);
			Add<LavaBlock>(lava, l => { l.SpriteVariants = Arts("lava", 2); l.HardSprites = Arts("lava_hard", 2); l.CoreLight = core; l.CoreLight2 = core2; l.HardBlock = hard; });
			return lava;
		}
	}
}
