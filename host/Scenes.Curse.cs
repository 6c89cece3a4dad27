// The curse's furniture: the aura effect the meter and the cursed message throw, the message's blankets,
// and a map room's curse overlay (CurseRoom child with its CurseEye eyes, whose pupils follow the mouse)
// with the room's curse clips.
using System.Linq;
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class CurseParts
	{
		public static void Register()
		{
			Engine.Prefabs["Prefabs/Curse Effect"] = () =>
			{
				GameObject e = Obj("Curse Effect");
				Show(e, "curse_effect");
				Animator(e).State("play", 0.4f, null, false, Ev(0.4f, "OnAnimationEnd"));
				Add<MagicEffect>(e);
				return e;
			};
		}

		public static Transform Effect() { return Engine.Prefab("Prefabs/Curse Effect").transform; }

		/// <summary>The CursedMessage (hidden until the curse is full) and the two blankets it fades in.</summary>
		public static void Message(GameObject message)
		{
			Animator(message).State("show", 1f, null, false, Ev(0f, "CurseAuraBurst"));
			GameObject[] blankets = new[] { UILayer, 0 }.Select(l =>
			{
				GameObject b = Obj("Cursed Blanket", layer: l);
				Show(b, "blanket", new Color(0f, 0f, 0f, 0.7f));
				Add<SystemMenuBlanket>(b);
				return b;
			}).ToArray();
			Add<CursedMessage>(message, m => { m.CurseEffect = Effect(); m.Blanket = blankets[0]; m.Blanket_02 = blankets[1]; });
			message.SetActive(false);
		}

		/// <summary>
		/// A room's CurseRoom child (scale 0 until the room turns) with three eyes (each pupil follows the
		/// mouse, EyeFollowMouse, and glances about when it rests), and the room's curse
		/// clips: activate (EnterCurseRoom, then RandomEyeOpen), hold, start_disable and disable.
		/// </summary>
		public static GameObject Room(GameObject room)
		{
			GameObject curse = Obj("CurseRoom", room);
			Show(curse, "curse_room");
			curse.transform.localScale = Vector3.zero;
			foreach (float x in new[] { -0.1f, 0f, 0.1f })
			{
				GameObject eye = Obj("CurseEye", curse);
				// On the camera's plane, as the pupil aims at the mouse's world point there.
				eye.transform.localPosition = new Vector3(x, 0.03f, -10f);
				Show(eye, "curse_eye");
				Animator(eye).State("closed", 0.1f, null, true).State("start", 0.3f, "hold")
					.State("hold", 4f, null, true, Ev(0f, "RandomEyeAction")).State("blink", 0.3f, "hold").State("leer", 0.6f, "hold");
				CurseEye lashes = Add<CurseEye>(eye, c => c.EyeSprites = new Sprite[0]);
				GameObject pupil = Obj("Pupil", eye);
				pupil.transform.localPosition = new Vector3(0f, 0f, -0.1f);
				Show(pupil, "curse_eye_pupil");
				Add<EyeFollowMouse>(eye, f => { f.Pupil = pupil; f.Lashes = lashes; f.eyeRadius = 0.02f; });
			}
			System.Action<Animator> show = a => curse.transform.localScale = Vector3.one;
			room.GetComponent<Animator>().controller
				.State("activate_curse_room", 0.6f, "hold_curse_room", false, show, Ev(0f, "EnterCurseRoom"), Ev(0.5f, "RandomEyeOpen"))
				.State("hold_curse_room", 1f, null, true, show)
				.State("start_disable_curse_room", 0.15f)
				.State("disable_curse_room", 0.3f, "idle", false, a => curse.transform.localScale = Vector3.zero);
			return curse;
		}

		public static GameObject[] Eyes(GameObject curse) { return curse.GetComponentsInChildren<CurseEye>().Select(e => e.gameObject).ToArray(); }
	}
}
