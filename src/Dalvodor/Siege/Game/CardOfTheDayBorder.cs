/*
 * Empty MonoBehaviour component that adds no fields or behaviour of its own.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class CardOfTheDayBorder : MonoBehaviour
    {
    }
}
