using Febucci.UI;
using UnityEngine;

public class Enums : MonoBehaviour
{
}
