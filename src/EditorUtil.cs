/*
 * Holds one compile-time constant that names Japanese as a system language.
 */
using UnityEngine;

public class EditorUtil
{

	public const SystemLanguage language = SystemLanguage.Japanese;
	
}
