using UnityEngine;

// Moves and turns one world object over a span of time for an animation. Running operators are
// listed in Main.tOperators; their animation steps them each frame.
public class TransformOperator
{
    public AnimDef owner;
    public Transform target;
    public Vector3 startPosition;
    public Vector3 endPosition;
    public Quaternion startRotation;
    public Quaternion endRotation;
    public float duration;
    public float elapsed;

    // translate is added to the local position, rotate (Euler degrees) turns the local rotation.
    public TransformOperator(AnimDef owner, Transform target, Vector3 translate, Vector3 rotate, float duration)
    {
        this.owner = owner;
        this.target = target;
        this.duration = duration;
        startPosition = target.localPosition;
        endPosition = startPosition + translate;
        startRotation = target.localRotation;
        endRotation = startRotation * Quaternion.Euler(rotate);
    }

    // Advances by dt; true once the motion is complete.
    public bool Step(float dt)
    {
        elapsed += dt;
        float k = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        target.localPosition = Vector3.Lerp(startPosition, endPosition, k);
        target.localRotation = Quaternion.Slerp(startRotation, endRotation, k);
        return k >= 1f;
    }
}
