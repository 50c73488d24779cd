using UnityEngine;

public class NewRoundScreenController : MonoBehaviour {
}
