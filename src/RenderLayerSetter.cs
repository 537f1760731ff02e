/*
 * On start, gives the Renderer on each listed GameObject the same sorting layer ID and sorting
 * order, so they draw in that layer slot.
 */
using UnityEngine;

public class RenderLayerSetter : MonoBehaviour
{
    public GameObject[] renderers;

    public int layerID;
    public int layerOrder;

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].GetComponent<Renderer>().sortingLayerID = layerID;
            renderers[i].GetComponent<Renderer>().sortingOrder = layerOrder;
        }
    }
}
