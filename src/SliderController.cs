/*
 * Component with empty Start and Update, so attaching it does nothing at runtime.
 */
using UnityEngine;

public class SliderController : MonoBehaviour {

    void Start() {

    }

    void Update() {
    
    }
}
