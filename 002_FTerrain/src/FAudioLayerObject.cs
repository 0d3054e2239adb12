/*
 * Pairs an AudioSource or FSuperImposeTrack with an audio layer and its prototype, and applies the
 * layer's volume to it. The constructors differ only in which target they store and whether the
 * prototype is looked up from the layer or passed in.
 */
using UnityEngine;

[System.Serializable]
public class FAudioLayerObject
{
    public string name;
    public FAudioLayer layer;

    public AudioSource source;
    public FAudioLayerPrototype prototype;
    public FGeneralSoundEmitter emitter;
    public FSuperImposeTrack imposeObj;

    public FAudioLayerObject()
    {
    }

    public FAudioLayerObject(FAudioLayer ly, AudioSource src)
    {
        layer = ly;
        source = src;
        prototype = FMainAudioController.GetLayerPrototype(ly);
        name = src.gameObject.name;
    }

    public FAudioLayerObject(FAudioLayer ly, FSuperImposeTrack cmp)
    {
        layer = ly;
        prototype = FMainAudioController.GetLayerPrototype(ly);
        imposeObj = cmp;
        name = cmp.gameObject.name;
    }

    public FAudioLayerObject(FAudioLayer ly, AudioSource src, FGeneralSoundEmitter emt)
    {
        name = src.gameObject.name;
        layer = ly;
        source = src;
        prototype = FMainAudioController.GetLayerPrototype(ly);
        emitter = emt;
    }

    public FAudioLayerObject(FAudioLayer ly, AudioSource src, FAudioLayerPrototype pr)
    {
        layer = ly;
        source = src;
        prototype = pr;
        name = src.gameObject.name;
    }

    /// <summary>
    /// Writes the volume onto the prototype rather than onto this object alone, then reapplies it
    /// here.
    /// </summary>
    public void SetVolume(float vl)
    {
        prototype.layerVolume = vl;
        UpdateVolume();
    }

    /// <summary>
    /// Engine layers are never adjusted here. A superimpose track updates itself, an emitter's
    /// source gets modValue times the layer volume (0.5 × 0.8 gives 0.4), wind layers are muted,
    /// and any other source takes the layer volume directly.
    /// </summary>
    public void UpdateVolume()
    {
        if (source == null && imposeObj == null)
        {
            return;
        }

        if (layer == FAudioLayer.Engines || layer == FAudioLayer.AiEngines)
        {
            return;
        }


        if (imposeObj != null)
        {
            imposeObj.UpdateVolumes();
            return;
        }

        if (emitter != null)
        {
            source.volume = emitter.modValue * GetVolume();
            return;
        }

        if (layer == FAudioLayer.Wind || layer == FAudioLayer.DirectWind)
        {
            source.volume = 0f;
        }
        else
        {
            source.volume = GetVolume();
        }
    }

    public float GetVolume()
    {
        return prototype.GetVolume();
    }
}
