/*
 * Empty internal class with no members.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Hub
{
    internal class CrossPromotion
    {
    }
}
