/*
 * Declares a Unity component that has no fields, methods or behaviour.
 */
using UnityEngine;

public class IAPController : MonoBehaviour 
{

}
