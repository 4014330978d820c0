/*
 * Loads a newline-separated name list from a Resources text asset on first use and shuffles it
 * with a fixed seed. It then hands out names either in rotating order from a random start, or by
 * an id taken modulo the list length.
 */
using UnityEngine;

namespace Assets._Others {
internal class Names  {

    private int lastGivenNameNumber = 0;
    private string fileName;
    private string[] _names;
    private bool notInitialized = true;

    public Names(string fileNameWithNames) {
        fileName = fileNameWithNames;
    }

    public static Names playerNames = new Names("TextAssets/PlayerNames");
    public static Names botNames = new Names("TextAssets/BotNames");

    void Initialize() {
        TextAsset txt = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
        _names = txt.text.Split('\n');
        Utilities.Shuffle(_names, (int)465738);
        // Unity's integer Random.Range excludes its maximum, so the starting index lies between 0
        // and Length - 2.
        lastGivenNameNumber = Random.Range(0, _names.Length - 1);
        notInitialized = false;
    }

    public string RandomName {
        get {
            if (notInitialized)
                Initialize();
            if (++lastGivenNameNumber >= (_names.Length))
                lastGivenNameNumber = 0;
            return _names[lastGivenNameNumber];
        }
    }

    public string GetRandomName(int id) {
        if (notInitialized)
                Initialize();
        return _names[id % _names.Length];
    }
}
}
