using UnityEngine;

public class GlassPaneController : MonoBehaviour {
}
