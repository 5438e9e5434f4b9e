// Stand-in for the 3D-touch (pressure) input plugin: no pressure touch here, so instance stays null.
using System.Collections.Generic;

public class InputManager
{
    public static InputManager instance;

    public List<ForceTouch> touches;

    public class ForceTouch
    {
        public float force;
        public float maxforce;
    }
}
