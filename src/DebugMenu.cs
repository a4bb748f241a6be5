/*
 * Debug component holding a BookController reference; its Start does nothing.
 */
using UnityEngine;

public class DebugMenu : MonoBehaviour {
    public BookController bookController;

    private bool showMenu;
    private bool started;

    void Start () {
    }
    
    
}
