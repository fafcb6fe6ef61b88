/*
 * Plain JSON data holders: MyObject opts in, so only its Key and Value serialize, under those
 * names.
 */
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(MyObject))][JsonObject(MemberSerialization.OptIn)]

public class MyObject
{
    [JsonProperty(PropertyName = "Key")]
    public string Key { get; set; }
    [JsonProperty(PropertyName = "Value")]
    public string Value { get; set; }


}
public class json_data
{
  
    public  string total { get; set; }
    public string records { get; set; }
   
}
