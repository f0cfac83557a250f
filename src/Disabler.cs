using UnityEngine;

public class Disabler : MonoBehaviour
{
    void Start()
    {
        // Start runs once, so the object stays active if something re-enables it later.
        gameObject.SetActive(false);
    }
    void Update()
    {
        
    }
}
