/*
 * An empty MonoBehaviour that defines no fields or methods.
 */
using UnityEngine;

public class CarlaAnimationEvents : MonoBehaviour
{

}
