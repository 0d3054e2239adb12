using System;
using UnityEngine;

/// <summary>
/// What an AI noticed: the transform behind a sound or vision emitter.
/// </summary>
[Serializable]
public class AwarenessTargetInfo
{
	public Transform tgtTr;
}
