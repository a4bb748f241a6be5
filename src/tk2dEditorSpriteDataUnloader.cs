/*
 * Gives sprite collection data Register and Unregister hooks that do nothing, and runs in edit
 * mode.
 */
using UnityEngine;


[ExecuteInEditMode]
public class tk2dEditorSpriteDataUnloader : MonoBehaviour
{
    // this class is intentionally left empty
    public static void Register( tk2dSpriteCollectionData data ) { }
    public static void Unregister( tk2dSpriteCollectionData data ) { }
}
