// Stand-in for the TexturePacker sprite animation's TPFameInfo (sic): one frame of a sprite sheet, as handed to a TPFrameHolder; no atlas is loaded, so it holds nothing.
public class TPFameInfo
{
}
