using UnityEngine;

public class COMSetter : MonoBehaviour
{

    //the local position for your center of mass around your model
    public Vector3 com;
    public Rigidbody rb;

    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // The die's bias is locked after this, so later bias changes cannot override this centre
        // of mass.
        rb.centerOfMass = com;
        GetComponent<DieObject>().allowBiasChanges = false;
    }
}
