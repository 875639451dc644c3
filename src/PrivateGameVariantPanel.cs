/*
 * A UIWindow subclass that adds no members, so all its behaviour comes from UIWindow.
 */
using UnityEngine;

public class PrivateGameVariantPanel : UIWindow
{
    
}
