using System;

namespace RALDARO.ClientNew.Assets.src.g;

/// <summary>
/// The small pet that follows a character. cmx/cmy is where it stands, cmtoX/cmtoY where it is
/// heading.
/// </summary>
public class PetFollow
{
    public int smallID;
    public bool isFly;
    public short offsetX;
    public short offsetY;
    public short[] idleFrames;
    public short[] runFrames;
    public short[] attackFrames;
    public int cmx;
    public int cmy;
    public int cmtoX;
    public int cmtoY;
    public int dir;

    public void remove()
    {
        // The pet leaves: it has nowhere left to go.
        cmtoX = cmx;
        cmtoY = cmy;
        idleFrames = runFrames = attackFrames = null;
    }
}
