/*
 * Writes one named shader float into every material in a ColARPageInfo's materialsToTexture array,
 * once or on every frame when everyFrame is set. Nothing happens while pageInfo holds no object.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory(ActionCategory.Material)]
[Tooltip("Sets a named float for every materialToTexture on a ColARPageInfo.")]
public class SetColARPageMaterialsFloat : FsmStateAction
{
    [ObjectType(typeof(ColARPageInfo))]
    public FsmObject pageInfo;

    [RequiredField]
    [Tooltip("A named float parameter in the shader.")]
    public FsmString namedFloat;

    [RequiredField]
    [Tooltip("Set the parameter value.")]
    public FsmFloat floatValue;

    [Tooltip("Repeat every frame. Useful if the value is animated.")]
    public bool everyFrame;

    public override void Reset()
    {
        pageInfo = null;
        namedFloat = string.Empty;
        floatValue = 0f;
        everyFrame = false;
    }

    public override void OnEnter()
    {
        DoSetMaterialFloat();

        if (!everyFrame)
        {
            Finish();
        }
    }

    public override void OnUpdate()
    {
        DoSetMaterialFloat();
    }

    void DoSetMaterialFloat()
    {
        if (pageInfo.Value != null)
        {
            ColARPageInfo info = pageInfo.Value as ColARPageInfo;
            for (int i = 0; i < info.materialsToTexture.Length; i++)
            {
                // Each material object is changed directly, so every renderer that shares that
                // material shows the new value.
                info.materialsToTexture[i].SetFloat(namedFloat.Value, floatValue.Value);
            }
        }
    }
}
}
