using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The name tag a multiplayer game mode puts over each other pilot's vehicle (its
	/// playerNamesDisp_prototype): the pilot's name and rank, turned to the camera, shown from 1 to
	/// 200 m away while no ground lies between.
	/// </summary>
	public static partial class Prefabs
	{
		static GameObject NameTag()
		{
			GameObject tag = Prefab("NameTag");
			Add<FGUIPlayerNameFloatingDisp>(tag, d =>
			{
				d.nameDisp = Make<TextMesh>("Name", tag.transform);
				d.rankDisp = Make<TextMesh>("Rank", tag.transform);
				d.graphics = new GameObject[] { d.nameDisp.gameObject, d.rankDisp.gameObject };
				d.positionOffset = new Vector3(0f, 8f, 0f);
				d.hideLayerMask = 1 << GameSceneBuilder.GroundLayer;
				d.minDist = 10f;
				d.maxDist = 2000f;
			});
			return tag;
		}
	}
}
