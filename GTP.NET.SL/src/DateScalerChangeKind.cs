/*
 * Four change kinds, numbered 0 to 3: code, userzoom, userpan and animation.
 */
namespace MelriLia.GTP
{
    public enum DateScalerChangeKind
    {
        code = 0,
        userzoom = 1,
        userpan = 2,
        animation = 3
    }
    
 
}
