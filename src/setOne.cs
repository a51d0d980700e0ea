/*
 * Sets this object's Scrollbar value to 1 once, at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class setOne : MonoBehaviour
{

    void Start()
    {
        GetComponent<Scrollbar>().value = 1;
    }


    void Update()
    {

    }
}
