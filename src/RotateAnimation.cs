using UnityEngine;

// Spins its object around the up axis at speed degrees per second (the loading placeholder of a node).
public class RotateAnimation : MonoBehaviour {
    public float speed = 10;

    void Update() {
        transform.Rotate(0, speed * Time.deltaTime, 0);
    }
}
