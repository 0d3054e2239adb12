// Stand-in for the TexturePacker sprite animation's TPSpriteAnimationEx: keeps the frames handed to it and the current frame; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class TPSpriteAnimationEx : MonoBehaviour, TPFrameHolder
{
    readonly List<TPFameInfo> frames = new List<TPFameInfo>();

    public int currentFrame { get; private set; }
    public bool isPlaying { get; private set; }

    public void addFrame(TPFameInfo frame)
    {
        frames.Add(frame);
    }

    public void GoToAndStop(int frame)
    {
        currentFrame = frames.Count > 0 ? Mathf.Clamp(frame, 0, frames.Count - 1) : frame;
        isPlaying = false;
    }
}
