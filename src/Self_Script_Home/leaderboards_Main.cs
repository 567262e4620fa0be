/*
 * Empty component with no fields or methods, so it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class leaderboards_Main : MonoBehaviour
{

}
