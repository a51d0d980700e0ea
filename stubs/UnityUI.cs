// Stand-in for Unity's UI, events, pointer events, UnityWebRequest and TextMeshPro.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        bool on = true;
        public bool interactable { get => on; set => Show(ref on, value, " interactable"); }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        float at;
        /// <summary>
        /// Not clamped here, and no onValueChanged is raised, unlike Unity, which keeps a slider
        /// within minValue to maxValue and notifies listeners.
        /// </summary>
        public float value { get => at; set => Show(ref at, value); }
    }

    public class Scrollbar : Selectable
    {
        float at;
        /// <summary>
        /// Not clamped here, unlike Unity, which keeps a scrollbar's value within 0 to 1.
        /// </summary>
        public float value { get => at; set => Show(ref at, value); }
    }

    public class RawImage : Behaviour
    {
        Texture shown;
        public Texture texture { get => shown; set => Show(ref shown, value); }
    }

    public class ScrollRect : Behaviour { }
}

namespace UnityEngine.Networking
{
    public class UploadHandler { public byte[] data; }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
    public class DownloadHandler { public byte[] data = new byte[0]; public string text => Encoding.UTF8.GetString(data); }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : YieldInstruction
    {
        readonly UnityWebRequest request;
        public UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        public override bool isDone => request.isDone;
    }

    // A real HTTP request; responseCode stays 0 when the server can't be reached.
    public class UnityWebRequest
    {
        readonly string url, method;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Task sending;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public long responseCode;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public bool isDone => sending != null && sending.IsCompleted;
        public void SetRequestHeader(string name, string value) => headers[name] = value;
        /// <summary>
        /// Empty here, while Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            sending = Send();
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Send()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
            foreach (var h in headers)
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            try
            {
                var answer = await WWW.client.SendAsync(message);
                responseCode = (long)answer.StatusCode;
                if (downloadHandler != null) downloadHandler.data = await answer.Content.ReadAsByteArrayAsync();
            }
            catch (HttpRequestException) { }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        string shown = "";
        public Color color;
        public string text { get => shown; set => Show(ref shown, value); }
        /// <summary>
        /// Does nothing here, unlike TextMeshPro, which rebuilds the text mesh.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public enum ContentType { Standard, Password }
        string typed = "";
        public ContentType contentType;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public void ForceLabelUpdate() { }

        public string text
        {
            get => typed;
            set
            {
                if (value == typed) return;
                typed = value;
                System.Console.WriteLine($"{name}: {(contentType == ContentType.Password ? new string('*', value.Length) : value)}");
                onValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        public class OptionData { public string text; }
        public List<OptionData> options = new List<OptionData>();
    }
}
