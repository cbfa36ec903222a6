/*
 * Holds the contact points of a collision together with the Unity collider involved.
 */
using UnityEngine;

namespace Evvivio
{
    public class CustomCollision2D
    {
        public CustomContactPoint2D[] Contacts;
        public Collider2D Collider;
    }
}
