/*
 * Holds a version string and exposes the most recently awakened instance through the static
 * Instance property.
 */
using UnityEngine;

public class VersionManager : MonoBehaviour
{
    public string version = "unversioned";
	// Use this for initialization
    void Awake()
    {
		Instance = this;
    }

    public static VersionManager Instance { get; private set; }

}
