/*
 * Clamps the width and height of the UIWidget on the same object between optional minimum and
 * maximum sizes. It runs at the lifecycle point chosen by Execute, and also on every OnGUI call
 * whatever Execute says. ExecuteInEditMode makes it run in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISetMaxMinSize : MonoBehaviour
{
    /// <summary>
    /// A value of -1 on either axis turns that bound off; any value of 0 or more is enforced.
    /// </summary>
    public Vector2Int MinSize = new Vector2Int(-1, -1);
    public Vector2Int MaxSize = new Vector2Int(-1, -1);
    public ExecuteType Execute = UISetMaxMinSize.ExecuteType.OnLateUpdate;

    [System.Serializable]
    public enum ExecuteType
    {
        OnEnable,
        OnStart,
        OnUpdate,
        OnLateUpdate
    }

    void Start()
    {
        if(Execute == UISetMaxMinSize.ExecuteType.OnStart)
        {
            UpdateRect();
        }
    }

    void OnEnable()
    {
        if (Execute == UISetMaxMinSize.ExecuteType.OnEnable)
        {
            UpdateRect();
        }
    }

    void Update()
    {
        if (Execute == UISetMaxMinSize.ExecuteType.OnUpdate)
        {
            UpdateRect();
        }
    }

    void LateUpdate()
    {
        if (Execute == UISetMaxMinSize.ExecuteType.OnLateUpdate)
        {
            UpdateRect();
        }
    }

    void OnGUI()
    {
        UpdateRect();
    }

    /// <summary>
    /// Minimum checks run before maximum checks, so if a minimum exceeds its maximum the maximum
    /// wins: MinSize.x 200, MaxSize.x 100, width 50 goes to 200, then to 100.
    /// </summary>
    private void UpdateRect()
    {
        UIWidget widget = GetComponent<UIWidget>();

        if (MinSize.x > -1 && widget.width < MinSize.x)
        {
            widget.width = MinSize.x;
        }

        if(MinSize.y > -1 && widget.height < MinSize.y)
        {
            widget.height = MinSize.y;
        }

        if(MaxSize.x > -1 && widget.width > MaxSize.x)
        {
            widget.width = MaxSize.x;
        }

        if(MaxSize.y > -1 && widget.height > MaxSize.y)
        {
            widget.height = MaxSize.y;
        }
        Debug.Log("Here");
    }

}
