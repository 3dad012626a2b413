/*
 * Unity-style explosion pushes for 2D rigidbodies: force points from the explosion toward the body
 * and scales linearly with distance over the radius.
 */
using UnityEngine;

public static class Rigidbody2DExtension 
{

     public static void AddExplosionForce(this Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius)
     {
          var dir = (body.transform.position - explosionPosition);
          // The factor falls linearly with distance. Distance 2 with radius 4 gives 0.5, and
          // distance equal to the radius gives 0.
          float wearoff = 1 - (dir.magnitude / explosionRadius);
          body.AddForce(dir.normalized * explosionForce * wearoff);
     }
 
     public static void AddExplosionForce(this Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius, float upliftModifier)
     {
          var dir = (body.transform.position - explosionPosition);
          float wearoff = 1 - (dir.magnitude / explosionRadius);
          Vector3 baseForce = dir.normalized * explosionForce * wearoff;
          body.AddForce(baseForce);
         
          // This factor uses upliftModifier instead of distance, so modifier 1 with radius 4 gives
          // 0.75. The push goes straight up and adds to the radial force.
          float upliftWearoff = 1 - upliftModifier / explosionRadius;
          Vector3 upliftForce = Vector2.up * explosionForce * upliftWearoff;
          body.AddForce(upliftForce);
     }
}
