using UnityEngine;
using UnityEngine.UI;

public class UIFollowWorldPosition : MonoBehaviour
{
    public RectTransform handle;
    public RectTransform canvasRect;
    public Transform objectToFollow;
    public Vector3 offset;
        
    //Update UI Element Position only when all other actions are finished
    void LateUpdate()
    {
        UpdateGUIPosition();
    }

    private void UpdateGUIPosition()
    {
        if (objectToFollow == null) return;
        
        // The offset is added in world space before projecting.
        Vector3 viewportPosition = MainCamera.Cam.CameraCompPlayground.WorldToViewportPoint(objectToFollow.position + offset);
        
        //Calculate position considering our percentage, using our canvas size
        //So if canvas size is (1100,500), and percentage is (0.5,0.5), current value will be (550,250)
        Vector3 proportionalPosition =
            new Vector3(canvasRect.sizeDelta.x * viewportPosition.x, canvasRect.sizeDelta.y * viewportPosition.y, 0);

        //Finally update position
        handle.anchoredPosition = proportionalPosition;
    }
}
