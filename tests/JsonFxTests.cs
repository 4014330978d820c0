using System;
using System.Collections.Generic;
using System.Text;
using Galmetec.ServerEngine.Client.JsonFx;
using Xunit;

public class JsonFxTests
{
    public enum Color { Red, Blue }

    public class Sample
    {
        public readonly string Version = "1.0.0";

        public string Name { get; set; }

        public Color Color { get; set; }

        public DateTime When { get; set; }

        public List<int> Numbers { get; set; }

        public Sample Child;

        [JsonIgnore]
        public string Secret { get; set; }

        public string Computed { get { return "x"; } }
    }

    // What the services write and read: names and values of anonymous objects, enums by name,
    // \/Date(ms)\/ dates, JsonIgnore'd, readonly and read-only members left out, member lists read
    // as lists while a top-level list request gives an array.
    [Fact]
    public void ServicePayloadsRoundTrip()
    {
        JsonWriterSettings settings = new JsonWriterSettings();
        settings.DateTimeSerializer = (x, value) => x.Write(@"\/Date(" + (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds + @")\/");
        Sample sample = new Sample
        {
            Name = "a \"b\" \\ c",
            Color = Color.Blue,
            When = new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc),
            Numbers = new List<int> { 1, 2 },
            Child = new Sample { Name = "child" },
            Secret = "hidden"
        };

        StringBuilder sb = new StringBuilder();
        new JsonWriter(sb, settings).Write(new { sample });
        string json = sb.ToString();
        Assert.StartsWith("{\"sample\":{\"Name\":\"a \\\"b\\\" \\\\ c\",\"Color\":\"Blue\",\"When\":\"\\/Date(1000)\\/\"", json);
        Assert.DoesNotContain("hidden", json);
        Assert.DoesNotContain("Version", json);
        Assert.DoesNotContain("Computed", json);

        string inner = json.Substring("{\"sample\":".Length, json.Length - "{\"sample\":".Length - 1);
        Sample back = (Sample)new JsonReader(inner).Deserialize(typeof(Sample));
        Assert.Equal(sample.Name, back.Name);
        Assert.Equal(Color.Blue, back.Color);
        Assert.Equal(sample.When, back.When);
        Assert.Equal(new List<int> { 1, 2 }, back.Numbers);
        Assert.Equal("child", back.Child.Name);
        Assert.Null(back.Secret);

        Sample[] list = (Sample[])new JsonReader("[{\"name\":\"n\",\"Color\":1,\"When\":\"2015-01-01T00:00:00Z\",\"Unknown\":3}]").Deserialize(typeof(List<Sample>));
        Assert.Equal("n", list[0].Name);
        Assert.Equal(Color.Blue, list[0].Color);
        Assert.Equal(new DateTime(2015, 1, 1, 0, 0, 0, DateTimeKind.Utc), list[0].When.ToUniversalTime());

        Assert.Throws<JsonDeserializationException>(() => new JsonReader("{\"Name\":").Deserialize(typeof(Sample)));
    }
}
