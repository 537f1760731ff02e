/*
 * Holds an inspector-assigned array of audio event packages on a component.
 */
using UnityEngine;

public class AudioClipPackageHolder : MonoBehaviour 
{
	public AudioEventPackage[] m_audioClipPackages;
}
