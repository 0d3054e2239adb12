using System;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The part Unity's player plays: a builder for each scene the game loads (the scene's objects,
	/// made with the game's own components), the prefabs the game loads from Resources, and the first
	/// scene. Tests call the same builders.
	/// </summary>
	public static class GameHost
	{
		public const string LoaderScene = "Loader";
		public const string MenuScene = "MainMenu";
		public const string NeutralScene = "NeutralScene";

		/// <summary>
		/// Registers every scene and (again) the prefabs; tests call it after EngineLoop.Reset.
		/// </summary>
		public static void RegisterScenes()
		{
			if (prefabRoot != null)
			{
				UnityEngine.Object.DestroyImmediate(prefabRoot);
			}
			// In the game's build order: the neutral scene is build index 1 (FDebugSceneLauncher loads it by index).
			EngineLoop.RegisterScene(LoaderScene, LoaderSceneBuilder.Build);
			EngineLoop.RegisterScene(NeutralScene, NeutralSceneBuilder.Build);
			EngineLoop.RegisterScene(MenuScene, MenuSceneBuilder.Build);
			foreach (string scene in GameCatalogue.GameScenes())
			{
				string name = scene;
				EngineLoop.RegisterScene(name, () => GameSceneBuilder.Build(name));
			}
			Prefabs.Register();
		}

		/// <summary>
		/// What the player does at launch: the first scene is loaded.
		/// </summary>
		public static void Boot()
		{
			RegisterScenes();
			EngineLoop.LoadSceneNow(LoaderScene);
		}

		// ---- helpers the builders share ----

		public static GameObject Obj(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.parent = parent;
			}
			return go;
		}

		public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
		{
			T c = go.AddComponent<T>();
			if (set != null)
			{
				set(c);
			}
			return c;
		}

		/// <summary>
		/// A new object under parent with one component.
		/// </summary>
		public static T Make<T>(string name, Transform parent, Action<T> set = null) where T : Component
		{
			return Add(Obj(name, parent), set);
		}

		/// <summary>
		/// The dfGUI root under owner, with its input manager and camera; the panels go under it.
		/// </summary>
		public static Transform GuiRoot(GameObject owner)
		{
			dfGUIManager manager = Make<dfGUIManager>("UI Root", owner.transform);
			Add<dfInputManager>(manager.gameObject);
			Add<Camera>(Obj("GUI Camera", manager.transform));
			return manager.transform;
		}

		/// <summary>
		/// A dfGUI control of type T (hidden unless visible), under parent.
		/// </summary>
		public static T Control<T>(string name, Transform parent, bool visible = false) where T : dfControl
		{
			T c = Make<T>(name, parent);
			c.IsVisible = visible;
			return c;
		}

		/// <summary>
		/// A shown label the game writes later, empty until then.
		/// </summary>
		public static dfLabel EmptyLabel(string name, Transform parent)
		{
			dfLabel label = Control<dfLabel>(name, parent, true);
			label.Text = string.Empty;
			return label;
		}

		/// <summary>
		/// A panel of the game's type P on its own dfPanel, hidden.
		/// </summary>
		public static P Panel<P>(string name, Transform parent, Action<P> set = null) where P : FGUIBasePanel
		{
			return Add(Control<dfPanel>(name, parent).gameObject, set);
		}

		/// <summary>
		/// A button that sends message to target when clicked (the game's FGUIButton message), with
		/// the GUI's click sound.
		/// </summary>
		public static dfButton Button(string name, Transform parent, GameObject target, string message, bool visible = true)
		{
			dfButton b = Control<dfButton>(name, parent, visible);
			Add<FGUIButton>(b.gameObject, fb =>
			{
				fb.message = new FGeneralObjMessage();
				fb.message.tgtObj = target;
				fb.message.message = message;
				fb.soundId = LoaderSceneBuilder.ButtonClick;
			});
			return b;
		}

		/// <summary>
		/// A button whose FGUIButton sends message with a value (a dfGUI binding with a value).
		/// </summary>
		public static dfButton ValueButton(string name, Transform parent, GameObject target, string message, float value)
		{
			dfButton b = Button(name, parent, target, message);
			FGeneralObjMessage m = b.GetComponent<FGUIButton>().message;
			m.messageType = FGeneralObjMessageType.Value;
			m.commValue = value;
			return b;
		}

		/// <summary>
		/// The labels, boxes and buttons a panel's prefab binds: each unset public field of a dfControl
		/// kind (a label, textbox, ...) gets a shown control of that kind under c (blank art).
		/// </summary>
		public static void Controls(Component c)
		{
			foreach (System.Reflection.FieldInfo f in c.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
			{
				if (typeof(dfControl).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(dfControl) && (f.GetValue(c) as UnityEngine.Object) == null)
				{
					f.SetValue(c, Obj(f.Name, c.transform).AddComponent(f.FieldType));
				}
			}
		}

		/// <summary>
		/// A trigger box on go (homes, gates, coins, zones).
		/// </summary>
		public static BoxCollider Trigger(GameObject go, Vector3 size, Vector3 center = default(Vector3))
		{
			return Add<BoxCollider>(go, c => { c.isTrigger = true; c.size = size; c.center = center; });
		}

		/// <summary>
		/// A kept root that is never active: the prefabs live under it, as assets outside any scene.
		/// </summary>
		static GameObject prefabRoot;

		public static GameObject PrefabRoot
		{
			get
			{
				if (prefabRoot == null)
				{
					prefabRoot = new GameObject("_Prefabs");
					prefabRoot.SetActive(false);
					UnityEngine.Object.DontDestroyOnLoad(prefabRoot);
				}
				return prefabRoot;
			}
		}
	}
}
