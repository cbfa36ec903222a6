/*
 * Holds collision results in a process-wide list, keyed by an ordered pair of instance ids, so (a,
 * b) and (b, a) are separate entries. Register appends without checking for duplicates, TryGet
 * returns the most recently added match, and only Purge removes entries.
 */
using System.Collections.Generic;

namespace Evvivio
{
    public static class Collisions
    {
        private class CollisionInfoAndInstanceIds
        {
            public int IssuerInstanceId;
            public int OtherInstanceId;
            public GenerateCollisionResult Info;
        }
        private static List<CollisionInfoAndInstanceIds> pendingCollisions = new List<CollisionInfoAndInstanceIds>();

        public static void Register(int issuerInstanceId, int otherInstanceId, GenerateCollisionResult info)
        {
            pendingCollisions.Add(new CollisionInfoAndInstanceIds() {IssuerInstanceId = issuerInstanceId, OtherInstanceId = otherInstanceId, Info = info});
        }

        public static bool TryGet(int issuerInstanceId, int otherInstanceId, out GenerateCollisionResult collisionInfo)
        {
            // The scan runs backwards so the latest registration for a pair wins over older ones.
            for (var i = pendingCollisions.Count - 1; i >= 0; i--)
            {
                var collisionInfoAndInstanceIds = pendingCollisions[i];
                if (collisionInfoAndInstanceIds.IssuerInstanceId == issuerInstanceId && collisionInfoAndInstanceIds.OtherInstanceId == otherInstanceId)
                {
                    collisionInfo = collisionInfoAndInstanceIds.Info;
                    return true;
                }
            }

            // On a miss the caller gets a fresh result with DetectedCollision false and null
            // contact arrays, rather than null.
            collisionInfo = new GenerateCollisionResult();
            return false;
        }

        public static void Purge()
        {
            pendingCollisions.Clear();
        }
    }
}
