// Stands in for the SimpleJSON-style JSONObject that the speech-recognition code reads Vosk results
// with (global namespace, as its callers use it without a using): a plain stand-in written from
// this program's callers, over Newtonsoft.Json's JToken. A missing key or index reads as a null
// node whose Value is "" and whose numbers are 0.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    private readonly JToken _token;

    public JSONObject() : this(new JObject())
    {
    }

    public JSONObject(JToken token)
    {
        _token = token ?? JValue.CreateNull();
    }

    public static JSONObject Parse(string json)
    {
        return new JSONObject(JToken.Parse(json));
    }

    public bool HasKey(string key)
    {
        return _token is JObject obj && obj.ContainsKey(key);
    }

    public JSONObject this[string key]
    {
        get => new JSONObject(_token is JObject obj ? obj[key] : null);
        set => ((JObject)_token)[key] = value?._token;
    }

    /// <summary>The object's members or the array's items.</summary>
    public IEnumerable<JSONObject> Children =>
        _token is JObject obj ? obj.Properties().Select(p => new JSONObject(p.Value))
        : _token is JArray array ? array.Select(t => new JSONObject(t))
        : Enumerable.Empty<JSONObject>();

    public string Value =>
        _token.Type == JTokenType.Null ? ""
        : _token.Type == JTokenType.String ? (string)_token
        : _token.ToString(Formatting.None);

    public float AsFloat => float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f;

    public override string ToString()
    {
        return _token.ToString(Formatting.None);
    }
}
