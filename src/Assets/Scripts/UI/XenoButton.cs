using UnityEngine;
using UnityEngine.UI;

// A menu button: the Button that menus enable and that game panels select
[RequireComponent(typeof(Button))]
public class XenoButton : MonoBehaviour {
}
