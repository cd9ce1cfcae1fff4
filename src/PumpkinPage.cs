/*
 * Carves a pumpkin mesh from a colouring page's extracted texture and shows it under
 * parentTransform. DoCarve finds the page by pageCode and replaces any existing pumpkin. It then
 * hides the parent, starts native generation with or without the alignment texture, and posts a
 * wait toast. Update polls the generator's finished flag, and CreatePumpkin builds the GameObject
 * with a squeeze modifier, frees the native model and removes the toast.
 */
using AOT;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PumpkinPage : MonoBehaviour {
    public Texture2D alignTex;
    public Texture2D mask;

    public Material DefaultMaterial;

    public bool doAlign = true;
    public float alignmentScale = 0.3f;

    public string pageCode;
    public bool debug;

    public Transform parentTransform;

    private string PopUpMessage = "Carving Pumpkin\nPlease Wait...";

    private GameObject Pumpkin;

    private bool hasStarted = false;

    private PumpkinGenerator pumpkinGenerator;

    //NOTE: This callback needs to be static because of IL2CPP work around
    //If you don't do this when doing an IL2CPP build you will get an ExecutionEngineException
    static PumpkinGenerator.PumpkinModelCreatedCallback qr;
    static PumpkinGenerator.PumpkinModelCreatedCallback qs;
    [MonoPInvokeCallbackAttribute (typeof(PumpkinGenerator.PumpkinModelCreatedCallback))]
    static void pumpkinModelCreatedCallback () {
        ReadyToCreatePumpkin = true;
    }

    static bool ReadyToCreatePumpkin = false;

    private void Start () {

        // Guards against DoCarve's explicit call and Unity's own Start each creating a generator.
        if (hasStarted) {
            return;
        }


        pumpkinGenerator = new PumpkinGenerator();

        parentTransform.gameObject.SetActive(false);

        hasStarted = true;
    }

    public void DoCarve() {

        // DoCarve may run before Unity calls Start, so this makes sure the generator exists.
        if (!hasStarted) {
            Start();
        }
        

        // get the texture, post return basically...
        ColARPage p = ColARManager.Instance.FindPageByCode(pageCode) as ColARPage;

        if (p == null) {
            Logger.LogError(this, "Cannot do carve for page " + pageCode + ". Page not found");
            return;
        }

        Texture2D imgTex = p.ExtractedTexture;
        if (imgTex == null) {
            Logger.LogError(this, "Cannot do carve for page " + pageCode + ". No texture");
            return;
        }

        // we should only have one pumpkin at a time, so delete an old one before making new
        if (Pumpkin != null) {
            Destroy(Pumpkin);
        }

        // Kept hidden until CreatePumpkin has a mesh to show.
        parentTransform.gameObject.SetActive(false);

        if (doAlign) {
            pumpkinGenerator.DoCarve(imgTex, mask, alignTex, alignmentScale, pumpkinModelCreatedCallback, debug);
        }
        else {
            pumpkinGenerator.DoCarve(imgTex, mask, pumpkinModelCreatedCallback, debug);
        }

        if (Toast.Instance != null) {
            Toast.Instance.AddMessage(PopUpMessage);
        }
    }

    private void Update () {

        // The flag is reset before building, so each finished carve produces exactly one pumpkin.
        if (pumpkinGenerator.IsFinishedProcessing()) {
            pumpkinGenerator.ResetFinishedProcessing();
            CreatePumpkin();
        }

    }

    private void CreatePumpkin() {

        parentTransform.gameObject.SetActive(true);

        Mesh mesh = pumpkinGenerator.CreateMesh();

        Pumpkin = new GameObject();
        Pumpkin.name = "Pumpkin";

        Pumpkin.AddComponent<MeshRenderer>().material = DefaultMaterial;
        Pumpkin.AddComponent<MeshFilter>().mesh = mesh;

        Pumpkin.transform.parent = parentTransform;

        Pumpkin.transform.localScale = new Vector3(0.0003f, 0.0003f, 0.0003f);
        Pumpkin.transform.localPosition = new Vector3(0f, 0.25f, 0f);
        Pumpkin.transform.localRotation = Quaternion.Euler(50f, 0f, -90f);
        // Copies the parent's layer so the same cameras render the pumpkin.
        Pumpkin.layer = parentTransform.gameObject.layer;

        // We also want to give the pumpkin the script to squeeze and modify
        MegaModifyObject mMod = Pumpkin.AddComponent<MegaModifyObject>();
        MegaSqueeze mSqu = Pumpkin.AddComponent<MegaSqueeze>();

        // Called after the MeshFilter already holds the new mesh; the squeeze then acts along Y.
        mMod.MeshUpdated ();
        mSqu.axis = MegaAxis.Y;
        mSqu.amount = 0.26f;
        mSqu.crv = -0.4f;
        mSqu.radialamount = 0.5f;
        mSqu.radialcrv = -0.73f;

        // Only safe here, after CreateMesh has copied every native buffer.
        pumpkinGenerator.Cleanup();

        if (Toast.Instance != null) {
            Toast.Instance.RemoveMessages(PopUpMessage);
        }

    }
 
}
