/*
 * Projectile whose launcher is pitched with the range formula d = v² sin(2θ) / g, solved for θ
 * using the projectile's velocity.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[ExecuteInEditMode]
public class BallisticProjectile : ProjectileEffect
{
    public float AngleOfReach(Vector3 distance)
    {        
        Debug.Log("Gravity magnitude: "+Physics.gravity.magnitude);
        Debug.Log("Distance magnitude: "+distance.magnitude);

        // Example: g 9.81, distance 100, velocity 300 give a ratio of about 0.0109 and an angle of
        // about 0.31 degrees; a ratio above 1 makes Asin return NaN.
        float angle = 0.5f * Mathf.Asin(
            (Physics.gravity.magnitude * distance.magnitude) / (velocity * velocity)) * Mathf.Rad2Deg;

        // The result is written as the Euler x (pitch) by AngleShot.
        return 270f - angle;
    }

    public void AngleShot(Transform origin, Transform target)
    {
        Vector3 distance = target.position;

        // The jitter only changes the yaw set by LookAt; the launch angle uses the distance to the
        // unjittered target.
        distance.x += Random.Range(-10,10);
        distance.z += Random.Range(-5,5);

        origin.LookAt(distance);
        
        Vector3 euler = origin.rotation.eulerAngles;

        Debug.Log("Euler at first: "+euler);

        euler.x = AngleOfReach(origin.position - target.position);

        Debug.Log("Euler after AngleOfReach: "+euler);

        origin.rotation = Quaternion.Euler(euler);
    
    }
}
