/*
 * Hides the inner circle each time this object is enabled and leaves the outer circle as it is.
 */
using UnityEngine;


public class YenWeddingContainer : MonoBehaviour
{
    #region Fields

    public Transform outerCircle;

    public Transform innerCircle;

    #endregion Fields

#region Methods

    void OnEnable()
    {
        innerCircle.gameObject.SetActive(false);
    }
#endregion Methods
}
