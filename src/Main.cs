/*
 * Drives a text-to-image client screen. Start restores the last settings from PlayerPrefs into the
 * UI and queries the credit portal. The generate button re-checks the credit count first; Generate
 * then reads the selectors, saves them and posts a hand-built JSON request to the server's
 * /process endpoint. Post decodes the returned base64 image into outputTexture, shows it and
 * starts redcount, which adjusts the local window_height offset and may report a use to the
 * portal. The action flag links Post, CancelGenerate and Timer, which spins the progress UI until
 * the flag changes. Results can be saved to disk or the Android gallery, or reused as the init
 * image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using System.Net.Http;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using Michsky.UI.ModernUIPack;
using System.Diagnostics;
using SFB;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using System.Text;



public class Main : MonoBehaviour
{
    public TMP_InputField prompt, negativePrompt;
    public Slider inferenceSteps, cfgScale;
    public Button generate, btCancelGenerate, SetAsMatch, btOpenLocation;
    public TMP_Text SoftVersion;
    public Button save;
    public RawImage result;
    public TMP_InputField seedUI;
    public TMP_Text log;
    public Button Randomizer;
    public SwitchManager Randomize;
    public Slider MabnaPower;
    public RawImage MabnaImage;
    public Button MabnaOpen, MabnaClear;

    public HorizontalSelector EngineType, SampleType, HdimX, HdimY, HMask;

   
    public ProgressBar ProgressBarLoad;


    /// <summary>
    /// Seed sent with the request; Generate copies it from seedUI and replaces it with a random
    /// value when Randomize is on.
    /// </summary>
    private string seed = "1";
    /// <summary>
    /// Static, so one value is shared by every Main instance; it maps one-to-one with
    /// SampleType.index through the tables in Start and Generate.
    /// </summary>
    public static string sampler = "k_euler_a";


    

    /// <summary>
    /// Response body of the last successful request, trimmed down to the base64 image text before
    /// it is decoded.
    /// </summary>
    private string sDb64FromServer;
    RenderTexture outputRenderTexture;
    Texture2D outputTexture;
    public Texture defaultImage;
	
	string EngTYPE = "HIGH";
	string engine = "";

    /// <summary>
    /// Shared flag: Generate sets it false before posting, and Post or CancelGenerate set it true,
    /// which is the change Timer waits for before it stops the spinner.
    /// </summary>
    private bool action = false;
    public RawImage spinner;

    /// <summary>
    /// Optional image sent as initImg; when it is null the request goes out with empty initImg and
    /// img2imgStrength fields.
    /// </summary>
    public Texture2D initImage;
    byte[] encJpg;
    string base64encJpg;
    private string resultFromServer;

    public Scrollbar MainScrollbar;
    public TMP_InputField phone, pass;
    public ModalWindowManager modal_Etebar, modal_User, modal_filter, modal_internet;
    public Button bt_order, bt_orderinAPP, bt_checkOrder;
    public TMP_Text TextEtebar;
    public TMP_Dropdown dropdownx;
	public bool IS_ANDROID = false;
    /// <summary>
    /// Base address for the /process POST; creditPortal is the base for the credit queries.
    /// </summary>
    public string server = "http://203.0.113.10:5000";
    public string creditPortal = "https://www.credit-portal.example";
    private float firstrun;

    private Stream matchImageStream;

    /// <summary>
    /// Requested output size; only 1024, 512, 448, 384, 320 and 256 map to selector positions,
    /// index 0 to 5 in that order.
    /// </summary>
    private int DimX = 512;
    private int DimY = 512;
    private string mask = "";
    /// <summary>
    /// Fraction from 0 to 1, derived from MabnaPower, which holds a percentage.
    /// </summary>
    private float img2imgstrength = 0.5f;
    /// <summary>
    /// Credit count kept as text and parsed back with int.Parse; 0 opens modal_Etebar and -1 opens
    /// modal_User.
    /// </summary>
    private string Etebar = "-1";
    String ed = "";
    /// <summary>
    /// Local offset added to the portal's count for display and for the generate check; saved under
    /// window_height, it is 4 on first run, and redcount lowers it by one per finished image until
    /// it reaches 0.
    /// </summary>
    private int window_height;

    // Use this for initialization
    void Start()
    {
        // Wires each button to its handler, then restores the saved settings. Each saved string or
        // size is matched against the same tables Generate uses, so a stored value missing from a
        // table leaves that selector's index unchanged before UpdateUI.
        generate.GetComponent<Button>().onClick.AddListener(CallCheckEtebarGenerate);
        btCancelGenerate.GetComponent<Button>().onClick.AddListener(CancelGenerate);
        save.GetComponent<Button>();
        save.onClick.AddListener(Save);
        btOpenLocation.GetComponent<Button>().onClick.AddListener(OpenLocation);
        SetAsMatch.GetComponent<Button>().onClick.AddListener(SetResultToMatch);
        Randomizer.GetComponent<Button>().onClick.AddListener(RandomizeSeed);
        MabnaOpen.GetComponent<Button>().onClick.AddListener(OpenMabnaFileDialog);
        MabnaClear.GetComponent<Button>().onClick.AddListener(Clear);
        bt_order.GetComponent<Button>().onClick.AddListener(Order);
        bt_orderinAPP.GetComponent<Button>().onClick.AddListener(OrderInAPP);
        bt_checkOrder.GetComponent<Button>().onClick.AddListener(CheckOrder);

        window_height = PlayerPrefs.GetInt("window_height",4);
        pass.text =PlayerPrefs.GetString("ps");
        phone.text = PlayerPrefs.GetString("ph");

        pass.contentType = TMP_InputField.ContentType.Password;
        // Each edit of phone or pass is written straight to PlayerPrefs, so later credit queries,
        // and the next run, use the latest values.
        phone.onValueChanged.AddListener((string a) =>

            {
                OnChangeUI();
            });
        pass.onValueChanged.AddListener((string a) =>

        {
            OnChangeUI();
        });


        spinner.enabled = false;
        ProgressBarLoad.gameObject.SetActive(false);

        prompt.text = PlayerPrefs.GetString("prompt", "astranout on mars riding on unicorn ");
        negativePrompt.text = PlayerPrefs.GetString("negativePrompt", "");


        // Only LOW and HIGH are recognised; any other stored value keeps the selector's current
        // index.
        EngTYPE = PlayerPrefs.GetString("EngTYPE", "HIGH");
		
			if (EngTYPE == "LOW") {EngineType.index = 0; }
            if (EngTYPE == "HIGH") { EngineType.index = 1;}
        EngineType.UpdateUI();
  




        ed = HdimX.sizex + Randomize.sizey;

        inferenceSteps.value = PlayerPrefs.GetFloat("steps", 30);
        cfgScale.value = PlayerPrefs.GetFloat("cfgScale", 8f);
        // Stored as a percentage, e.g. 50, which Generate divides by 100 to give 0.5.
        MabnaPower.value = PlayerPrefs.GetFloat("img2imgStrength", 50);
        

        seedUI.text = PlayerPrefs.GetString("seed", "1");
        DimX = PlayerPrefs.GetInt("width", 512);
        if (DimX == 1024) { HdimX.index = 0; }
        if (DimX == 512) { HdimX.index = 1; }
        if (DimX == 448) { HdimX.index = 2; }
        if (DimX == 384) { HdimX.index = 3; }
        if (DimX == 320) { HdimX.index = 4; }
        if (DimX == 256) { HdimX.index = 5; }
        HdimX.UpdateUI();

        DimY = PlayerPrefs.GetInt("height", 512);

        if (DimY == 1024) { HdimY.index = 0; }
        if (DimY == 512) { HdimY.index = 1; }
        if (DimY == 448) { HdimY.index = 2; }
        if (DimY == 384) { HdimY.index = 3; }
        if (DimY == 320) { HdimY.index = 4; }
        if (DimY == 256) { HdimY.index = 5; }
        HdimY.UpdateUI();

        sampler = PlayerPrefs.GetString("sampler", "k_euler_a");
        if (sampler == "k_euler_a") { SampleType.index = 0; }
        if (sampler == "k_euler") { SampleType.index = 1; }
        if (sampler == "k_lms") { SampleType.index = 2; }
        if (sampler == "ddim") { SampleType.index = 3; }
        if (sampler == "plms") { SampleType.index = 4; }
        if (sampler == "k_huen") { SampleType.index = 5; }
        if (sampler == "k_euler_ancestral") { SampleType.index = 6; }
        if (sampler == "k_dpm_2_ancestral") { SampleType.index = 7; }
        if (sampler == "k_dpmpp_2s_ancestral") { SampleType.index = 8; }
        if (sampler == "k_dpmpp_2m") { SampleType.index = 9; }
        
        SampleType.UpdateUI();

        mask = PlayerPrefs.GetString("mask", "");

        if (mask == "") { HMask.index = 0; }
        if (mask == "centralIconMask") { HMask.index = 1; }
        HMask.UpdateUI();

        // The default is the switch's current state, so a first run keeps whatever the scene sets.
        Randomize.isOn = PlayerPrefs.GetInt("Randomize", Randomize.isOn ? 1 : 0) == 1;
        Randomize.UpdateUI();

        // Fetches the credit count at launch so the label and modals are current before the first
        // generate.
        StartCoroutine(CheckEtebar());
       

        phone.ForceLabelUpdate();
        pass.ForceLabelUpdate();


        MainScrollbar.value = 1;

            SoftVersion.text = Application.version;
        }
    /// <summary>
    /// Runs only after CheckEtebarGenerate saw a positive count. Newlines become spaces, and tabs
    /// and carriage returns are dropped, so both prompts can sit inside JSON string literals
    /// without control characters.
    /// </summary>
    void Generate()
    {
        prompt.text = prompt.text.Replace("\n", " ");
        prompt.text = prompt.text.Replace("\r", "");
        prompt.text = prompt.text.Replace("\t", "");

        negativePrompt.text = negativePrompt.text.Replace("\n", " ");
        negativePrompt.text = negativePrompt.text.Replace("\r", "");
        negativePrompt.text = negativePrompt.text.Replace("\t", "");


        // Reads each selector back into its string or size; these index tables must stay in the
        // same order as those in Start.
        if (EngineType.index == 0) { EngTYPE = "LOW";}
        if (EngineType.index == 1) { EngTYPE = "HIGH";}
        


        if (SampleType.index == 0) { sampler = "k_euler_a"; }
        if (SampleType.index == 1) { sampler = "k_euler"; }
        if (SampleType.index == 2) { sampler = "k_lms"; }
        if (SampleType.index == 3) { sampler = "ddim"; }
        if (SampleType.index == 4) { sampler = "plms"; }
        if (SampleType.index == 5) { sampler = "k_huen"; }
        if (SampleType.index == 6) { sampler = "k_euler_ancestral"; }
        if (SampleType.index == 7) { sampler = "k_dpm_2_ancestral"; }
        if (SampleType.index == 8) { sampler = "k_dpmpp_2s_ancestral"; }
        if (SampleType.index == 9) { sampler = "k_dpmpp_2m"; }

        if (HdimX.index == 0) { DimX = 1024; }
        if (HdimX.index == 1) { DimX = 512; }
        if (HdimX.index == 2) { DimX = 448; }
        if (HdimX.index == 3) { DimX = 384; }
        if (HdimX.index == 4) { DimX = 320; }
        if (HdimX.index == 5) { DimX = 256; }

        if (HdimY.index == 0) { DimY = 1024; }
        if (HdimY.index == 1) { DimY = 512; }
        if (HdimY.index == 2) { DimY = 448; }
        if (HdimY.index == 3) { DimY = 384; }
        if (HdimY.index == 4) { DimY = 320; }
        if (HdimY.index == 5) { DimY = 256; }
		
		        // HIGH always sends 1024 by 1024 and moves both size selectors to index 0,
		        // whatever was chosen.
		        if(EngTYPE == "HIGH"){
            HdimX.index = 0;
            HdimX.UpdateUI();
            HdimY.index = 0;
            HdimY.UpdateUI();
            DimX = 1024;
            DimY = 1024;
			engine = "aiFyXL_0_9";
		}
		
		        // LOW does not accept 1024, so a 1024 side drops to 512 and its selector moves to
		        // index 1; e.g. 1024 by 384 becomes 512 by 384.
		        if(EngTYPE == "LOW"){
            if (DimX == 1024){DimX = 512;HdimX.index = 1;HdimX.UpdateUI();}
            if (DimY == 1024){DimY = 512;HdimY.index = 1;HdimY.UpdateUI();}
			engine = "aiFy_XL";
		}
	

       
        if (HMask.index == 0) { mask = ""; }
        if (HMask.index == 1) { mask = "centralIconMask"; }

        // E.g. a slider value of 75 gives 0.75.
        img2imgstrength = MabnaPower.value / 100;
        seed = seedUI.text;

        // The int overload of Random.Range excludes its upper bound, so the seed lies between
        // 100000 and 9999998; it is written back to seedUI so the saved prefs and Save use it.
        if (Randomize.isOn) { seed = Random.Range(100000, 9999999).ToString(); seedUI.text = seed; }

        // Settings are saved before the prompt check, so they are kept even when no request is
        // sent.
        PlayerPrefs.SetString("prompt", prompt.text);
        PlayerPrefs.SetString("negativePrompt", negativePrompt.text);

        PlayerPrefs.SetString("EngTYPE", EngTYPE);
		PlayerPrefs.SetInt("width", DimX);
        PlayerPrefs.SetInt("height", DimY);

        PlayerPrefs.SetFloat("steps", inferenceSteps.value);
        PlayerPrefs.SetFloat("cfgScale", cfgScale.value);
        PlayerPrefs.SetString("sampler", sampler);
        PlayerPrefs.SetString("seed", seedUI.text);
        PlayerPrefs.SetString("mask", mask);
        PlayerPrefs.SetFloat("img2imgStrength", MabnaPower.value);
        if (Randomize.isOn) { PlayerPrefs.SetInt("Randomize", 1); }
        if (!Randomize.isOn) { PlayerPrefs.SetInt("Randomize", 0); }
        // The invoice value is assembled from two base64 fragments and decoded to UTF-8 at run
        // time before it goes into the request body.
        String sKey1 = "RV9LRVk=";
            String sKey = "SU5WT0lD" + sKey1;
            String ke = Encoding.UTF8.GetString(System.Convert.FromBase64String(sKey));
        // Reset before Post starts, so Timer, started after it, captures false and loops until
        // Post or CancelGenerate sets the flag to true.
        action = false;
        if (prompt.text != null && prompt.text != "")
        {
            // Backslashes are doubled before quotes are escaped; in the reverse order the
            // backslashes added for the quotes would be doubled too and break the JSON string.
            string data = prompt.text.Replace("\\", "\\\\").Replace("\"", "\\\"");
            string neg = negativePrompt.text.Replace("\\", "\\\\").Replace("\"", "\\\"");

            // The init image is copied to a readable texture, scaled to the request size, copied
            // again and encoded as JPG and then base64 for the initImg field.
            if (initImage != null)
            {
                Texture2D t = DeCompress(initImage);
                AiKodex.TextureScale.Bilinear(t, DimX, DimY);
                encJpg = DeCompress(t).EncodeToJPG();
                base64encJpg = System.Convert.ToBase64String(encJpg);

                // Every value, numbers included, is sent as a quoted JSON string.
                StartCoroutine(Post(server + "/process","{\"engine\":\""+ engine +"\""+ ",\"invoice\":\""+ ke + "\"" + ",\"data\":\"" + data + "\"" + ",\"neg\":\"" + neg + "\"" + ",\"width\":\"" + $"{DimX}" + "\"" + ",\"height\":\"" + $"{DimY}" + "\"" + ",\"steps\":\"" + $"{inferenceSteps.value}" + "\"" + ",\"cfgScale\":\"" + $"{cfgScale.value}" + "\"" + ",\"sampler\":\"" + sampler + "\"" + ",\"seed\":\"" + seed + "\"" + ",\"initImg\":\"" + base64encJpg + "\"" + ",\"img2imgStrength\":\"" + $"{img2imgstrength}" + "\"" + ",\"mask\":\"" + mask + "\"}"));
            }
            else {
             


                // Without an init image the initImg, img2imgStrength and mask fields go out empty,
                // so a selected mask is not sent on this path.
                StartCoroutine(Post(server + "/process", "{\"engine\":\"" + engine + "\"" + ",\"invoice\":\"" + ke + "\"" + ",\"data\":\"" + data + "\"" + ",\"neg\":\"" + neg + "\"" + ",\"width\":\"" + $"{DimX}" + "\"" + ",\"height\":\"" + $"{DimY}" + "\"" + ",\"steps\":\"" + $"{inferenceSteps.value}" + "\"" + ",\"cfgScale\":\"" + $"{cfgScale.value}" + "\"" + ",\"sampler\":\"" + sampler + "\"" + ",\"seed\":\"" + seed + "\"" + ",\"initImg\":\"" + "" + "\"" + ",\"img2imgStrength\":\"" + "" + "\"" + ",\"mask\":\"" + "\"}"));
            }
            // Started after Post, whose coroutine has already run up to its first yield, so the
            // flag Timer captures is the false set above.
            StartCoroutine(Timer());
        }
        else { log.text  = "Log: Please enter a prompt"; log.color = Color.yellow;
        }
    }



    /// <summary>
    /// Saves both fields under ph and ps, where Start reads them back.
    /// </summary>
    public void OnChangeUI()
    {
        PlayerPrefs.SetString("ph", phone.text);
        PlayerPrefs.SetString("ps", pass.text);
    }
    /// <summary>
    /// Sets action so Timer's loop ends, and hides the progress UI at once; the request itself
    /// keeps running, and Post still shows its result when it arrives.
    /// </summary>
    void CancelGenerate()
    {
        action = true;
        spinner.enabled = false;
        ProgressBarLoad.gameObject.SetActive(false);
        generate.interactable = true;


    }
    /// <summary>
    /// Replaces the prompt with the system clipboard text rather than appending to it.
    /// </summary>
    public void PastClipBoard()
    {
        prompt.text = GUIUtility.systemCopyBuffer;


    }
    /// <summary>
    /// Opens a single-selection native file dialog filtered to JPG, PNG and GIF; the result arrives
    /// asynchronously in OnMatchImageStreamSelected.
    /// </summary>
    void OpenMabnaFileDialog()
    {
        string Title = "Select a Match image";
        var extensions = new[] {
        new ExtensionFilter("Image Files ", "*.JPG;*.PNG;*.GIF" ),
        };



        StandaloneFileBrowser.OpenFilePanelAsync(Title, null, extensions, false, OnMatchImageStreamSelected);





    }

    /// <summary>
    /// Ignores a cancelled dialog or an item without data; only the first file is used.
    /// </summary>
    void OnMatchImageStreamSelected(IList<ItemWithStream> files)
    {

        if (files != null && files.Count > 0 && files[0].HasData)
        {
            matchImageStream = files[0].OpenStream();
            LoadMatchImage(matchImageStream);
        }
    }

    void LoadMatchImage(Stream stream)
    {
        StartCoroutine(DoLoadMatchImage(stream));
    }
    /// <summary>
    /// Waits for the end of two frames, then reads the whole stream into one buffer; LoadImage
    /// resizes the 4 by 4 placeholder to the decoded image's size. The stream is closed here, so
    /// matchImageStream cannot be read again afterwards.
    /// </summary>
    IEnumerator DoLoadMatchImage(Stream stream)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        initImage = new Texture2D(4, 4);
        Byte[] byteArray = new byte[stream.Length];
        stream.Read(byteArray, 0, (Int32)stream.Length);
        initImage.LoadImage(byteArray);
        MabnaImage.texture = initImage;

        stream.Close();

    }
    void RandomizeSeed()
    {
        // Six-digit seed from 100000 to 999998, a narrower range than Generate uses when Randomize
        // is on.
        seed = Random.Range(100000, 999999).ToString();
        seedUI.text = seed;
    }




    /// <summary>
    /// With initImage null, the next Generate takes the text-only request path.
    /// </summary>
    void Clear()
    {
        initImage = null;
        MabnaImage.texture = defaultImage;
    }

    void SetResultToMatch()
    {
        // defaultImage means nothing has been generated yet; the result texture object itself
        // becomes the init image, so both fields refer to the same texture.
        if (result.texture != defaultImage)
        {

            initImage = outputTexture;
            MabnaImage.texture =  outputTexture;
        }
    }
    void CheckOrder()
    {

        StartCoroutine(CheckEtebar());
    }
    /// <summary>
    /// Queries the portal with type=A and shows the returned count plus window_height. int.Parse
    /// throws on a non-integer body, which ends the coroutine before the modal checks. E.g. a
    /// response of -1 with window_height 4 shows 3 and opens neither modal.
    /// </summary>
    IEnumerator CheckEtebar()
    {
        WWW www = new WWW(creditPortal + "/1?phone=" + phone.text + "&moaref=" + pass.text + "&order=0&type=A");
        yield return www;
        if (www.error != null)
        {
            log.text = www.error;
            log.color = Color.yellow;
            modal_internet.OpenWindow();
        }
        else
        {

            TextEtebar.text = (int.Parse(www.text) + window_height).ToString();
            Etebar = (int.Parse(www.text) + window_height).ToString();
            TextEtebar.ForceMeshUpdate();
            if (int.Parse(Etebar) == 0)
            {
                modal_Etebar.OpenWindow();

            }

            if (int.Parse(Etebar) == -1)
            {
                modal_User.OpenWindow();

            }
        }
    }

    void CallCheckEtebarGenerate()
    {
        StartCoroutine(CheckEtebarGenerate());
    }
    /// <summary>
    /// Disables generate while the query runs; after a network error it is enabled again here, and
    /// after a started generation Timer enables it.
    /// </summary>
    IEnumerator CheckEtebarGenerate()
    {
        generate.interactable = false;
        WWW www = new WWW(creditPortal + "/1?phone=" + phone.text + "&moaref=" + pass.text + "&order=0&type=A");
        yield return www;
        if (www.error != null)
        {
            log.text = "Please check Your Internet Connectin and Your VPN " ;
            log.color = Color.yellow;
            modal_internet.OpenWindow();
            generate.interactable = true;
        }
        else
        {
            TextEtebar.text = (int.Parse(www.text) + window_height).ToString();
            Etebar = (int.Parse(www.text) + window_height).ToString();
            // E.g. portal 0 with window_height 2 gives Etebar 2, and 2 + 2 = 4 > 0, so Generate
            // runs; with window_height 0, the same portal value skips Generate and opens
            // modal_Etebar.
            if (int.Parse(Etebar) + window_height > 0)
            {
                Generate();
            }
            if (int.Parse(Etebar) == 0)
            {
                modal_Etebar.OpenWindow();

            }

            if (int.Parse(Etebar) == -1)
            {
                modal_User.OpenWindow();

            }
        }
    }
    /// <summary>
    /// Opens Explorer on the Saves folder beside the data folder; Process.Start with explorer.exe
    /// works only on Windows.
    /// </summary>
    void OpenLocation()
    {
        string destination = Application.dataPath + "/../Saves/";
        destination = destination.Replace(@"/", @"\");   // explorer doesn't like front slashes
        Process.Start("explorer.exe", "/open," + destination);
    }


    /// <summary>
    /// Runs after each decoded result. It re-queries the count, lowers window_height by one down to
    /// 0 and saves it, then sends a type=D request through Redcounter only when the portal's own
    /// count is positive. E.g. portal 5 and window_height 2: the offset becomes 1, the label shows
    /// 6, then 5 once the type=D request is started.
    /// </summary>
    IEnumerator redcount()
    {
        generate.interactable = false;
        WWW www = new WWW(creditPortal + "/1?phone=" + phone.text + "&moaref=" + pass.text + "&order=0&type=A");
        yield return www;
        if (www.error != null)
        {
            log.text = "Please check Your Internet Connectin and Your VPN " ;
            log.color = Color.yellow;
            modal_internet.OpenWindow();
            generate.interactable = true;
        }
        else
        {
            if (window_height > 0)
            {
                window_height--;
            }
            PlayerPrefs.SetInt("window_height", window_height);
            TextEtebar.text = (int.Parse(www.text) + window_height).ToString();
            // Unlike CheckEtebar, here Etebar holds the portal's count without the offset.
            Etebar = int.Parse(www.text).ToString();
            if (int.Parse(Etebar) > 0)
            {

                StartCoroutine(Redcounter());
                
                TextEtebar.text = (int.Parse(www.text) + window_height -1).ToString();
            }
        }
    }
    /// <summary>
    /// Sends the type=D query and ignores its response and any error.
    /// </summary>
    IEnumerator Redcounter()
    {

        WWW www = new WWW(creditPortal + "/1?phone=" + phone.text + "&moaref=" + pass.text + "&order=0&type=D");
        yield return www;
    }


    /// <summary>
    /// The file name is built from the seed in seedUI and a timestamp down to the second.
    /// </summary>
    void Save()
    {
        if (result.texture != defaultImage)
        {
            string date = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            seed = seedUI.text;
            // Used only on the Android gallery path; the desktop path writes seed-timestamp.png
            // under Saves.
            string fileName = string.Format("{0}{1}{2}.png", Application.productName, "_" + seed + "_", date);



            if (IS_ANDROID)
            {
                NativeGallery.SaveImageToGallery(outputTexture, Application.productName + " Captures", fileName);
                log.text = " عکس در گوشی ذخیره شد " + seed;
                log.color = Color.white;
            }
            else
            {
                log.color = Color.yellow;
                // File.WriteAllBytes throws if the Saves folder does not exist.
                File.WriteAllBytes(Application.dataPath + "/../Saves/" + seed + "-" + date + ".png", outputTexture.EncodeToPNG());
                log.text =" عکس ذخیره شد " + seed;
                log.color = Color.white;
            }


        }
        else { log.text = "Log: Please Generate an Image before Saving"; log.color = Color.yellow; }






    }

    /// <summary>
    /// Sends the JSON body through a raw upload handler and buffers the reply. Any response code
    /// other than 200 opens modal_filter; in both cases action becomes true, which ends Timer.
    /// </summary>
    private IEnumerator Post(string url, string bodyJsonString)
    {
        var request = new UnityWebRequest(url, "POST");


        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(bodyJsonString);

        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");


        yield return request.SendWebRequest();
        while (!request.isDone) { yield return new WaitForEndOfFrame(); }

        if (request.responseCode.ToString() != "200")
        {
            action = true;
            log.text = "Please check Your Internet Connectin and Your VPN ";
            log.color = Color.yellow;
            modal_filter.OpenWindow();
        }
        else
        {
            {

                action = true;
                log.color = Color.white;
                // The body must hold the base64 image with exactly 9 characters before it and 3
                // after; those fixed counts are cut off here, and a shorter body makes Remove
                // throw.
                sDb64FromServer = request.downloadHandler.text;

                //get data process
                sDb64FromServer = sDb64FromServer.Remove(0, 9);
                sDb64FromServer = sDb64FromServer.Remove(sDb64FromServer.Length - 3);

  
                //get data process end


                Byte[] imageBytes = Convert.FromBase64String(sDb64FromServer);

                // The 512 by 512 render texture only supplies the starting size; LoadImage resizes
                // outputTexture to the decoded image.
                outputRenderTexture = new RenderTexture(512, 512, 16, RenderTextureFormat.ARGB32);
                outputRenderTexture.Create();
                outputTexture = new Texture2D(outputRenderTexture.width, outputRenderTexture.height);
                outputRenderTexture.Release();
                outputTexture.LoadImage(imageBytes);

                outputTexture.Apply();
                result.texture = outputTexture;

                // Counts this finished image against the credit; see redcount.
                StartCoroutine(redcount());

                int width = DimX;
                int height = DimY;

                // The on-screen size is capped at 512 per side and divided by 1.13; e.g. a 1024 by
                // 384 request is shown at about 453 by 340.
                if (width == 1024) width = 512;
                if (height == 1024) height = 512;





                result.GetComponent<RectTransform>().sizeDelta = new Vector2(width /1.13f, height /1.13f);

            }
        }
        request.Dispose();

    }


    /// <summary>
    /// Captures action at the start and turns the spinner each frame until the flag differs from
    /// that value; the angle is -360 times the elapsed seconds, one full turn per second.
    /// </summary>
    IEnumerator Timer()
    {
        generate.interactable = false;
        var actionAtStart = action;
     

     
            while (actionAtStart == action)
            {
                   spinner.enabled = true;
                ProgressBarLoad.gameObject.SetActive(true);

                spinner.GetComponent<RectTransform>().localEulerAngles = Vector3.forward * (-Time.time) * (360);




                yield return null;
            }
            ProgressBarLoad.currentPercent = 0;
            spinner.enabled = false;
            ProgressBarLoad.gameObject.SetActive(false);
            generate.interactable = true;
      

    }

   

    /// <summary>
    /// Copies any texture, including compressed or non-readable ones, into a new CPU-readable
    /// Texture2D by blitting it to a temporary render texture and reading the pixels back. The
    /// active render texture is saved and restored and the temporary one is released, so the
    /// caller's render state is unchanged.
    /// </summary>
    public static Texture2D DeCompress(Texture2D source)
    {
        RenderTexture renderTex = RenderTexture.GetTemporary(
                    source.width,
                    source.height,
                    0,
                    RenderTextureFormat.Default,
                    RenderTextureReadWrite.Linear);

        Graphics.Blit(source, renderTex);
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTex;
        Texture2D readableText = new Texture2D(source.width, source.height);
        readableText.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
        readableText.Apply();
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(renderTex);
        return readableText;
    }


	
	    /// <summary>
	    /// Appends the chosen dropdown entry to the prompt, with a comma before it and a space
	    /// after it.
	    /// </summary>
	    public void DropDown(int Id)
    {
        prompt.text = prompt.text + ", " + dropdownx.options[Id].text + " ";

    }

    void Update()
    {


    }

    /// <summary>
    /// Overwrites any existing negative prompt with a fixed list of terms.
    /// </summary>
    public void NegReplace()
    {
        negativePrompt.text = ("poorly Rendered face, poorly drawn face, poor facial details, poorly drawn hands, poorly rendered hands, low resolution, bad composition, mutated body parts, blurry image, disfigured, oversaturated, bad anatomy, deformed body features");
    }

    public void OpenSite()
    {
        string url = "https://photo-studio-site.example/fa";

        Application.OpenURL(url);

    }

  


    /// <summary>
    /// On Android, opens the translation page in the in-app browser with a fixed page title;
    /// elsewhere, passes the same address to the system browser.
    /// </summary>
    public void OpenTranslate()
    {
       
     
            {



                if (IS_ANDROID)
                {

                    InAppBrowser.DisplayOptions displayOptions = new InAppBrowser.DisplayOptions();
                    displayOptions.displayURLAsPageTitle = false;
                    displayOptions.pageTitle = "ترجمه فارسی به انگلیسی";

                    InAppBrowser.OpenURL("https://translate.google.com/?sl=fa&tl=en&op=translate", displayOptions);

                }
                if (!IS_ANDROID)
                {

                    string url = "https://translate.google.com/?sl=fa&tl=en&op=translate";

                    Application.OpenURL(url);
                }
            }
       

    }

    /// <summary>
    /// Same split as OpenTranslate, except that the in-app browser cache is cleared first on
    /// Android.
    /// </summary>
    void OrderInAPP()
    {


        if (IS_ANDROID)
        {
            InAppBrowser.ClearCache();
            InAppBrowser.DisplayOptions displayOptions = new InAppBrowser.DisplayOptions();
            displayOptions.displayURLAsPageTitle = false;
            displayOptions.pageTitle = "Activation";

            InAppBrowser.OpenURL("https://credit-portal.example/3", displayOptions);
        }
        if (!IS_ANDROID)
        {

            string url = "https://credit-portal.example/3";

            Application.OpenURL(url);
        }
    }

    /// <summary>
    /// Always uses the system browser, whatever IS_ANDROID is set to.
    /// </summary>
    void Order()
    {

        string url = "https://credit-portal.example/3";
        Application.OpenURL(url);

    }
}
