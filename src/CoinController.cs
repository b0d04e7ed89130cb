using UnityEngine;
using Mirror;

public class CoinController : MonoBehaviour
{
    private Vector3 _spawnPosition;
    private bool _positionRecorded;

    void Awake()
    {
        RecordPosition();
    }

    // Works in edit mode to record the set position in the scene
    void OnValidate()
    {
        if (!Application.isPlaying)
        {
            RecordPosition();
        }
    }

    /// <summary>
    /// Called from Awake and, outside play mode, from OnValidate. Whatever position is current at
    /// that moment becomes the locked spawn point.
    /// </summary>
    void RecordPosition()
    {
        _spawnPosition = transform.position;
        _positionRecorded = true;
        
        // Disable physics immediately
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.simulated = false;
        }
    }

    void LateUpdate()
    {
        // Continuously lock position to prevent any physics movement
        if (_positionRecorded && transform.position != _spawnPosition)
        {
            transform.position = _spawnPosition;
        }
    }

    // Visual helper in editor
    void OnDrawGizmosSelected()
    {
        if (_positionRecorded)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(_spawnPosition, Vector3.one * 0.3f);
        }
    }
}
