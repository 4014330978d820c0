using System;
using System.Collections.Generic;

namespace Assets._Manager
{
    /// <summary>
    /// Translated description fragments; LanguageManager.ParseDescription puts entry N where a
    /// description holds "$N".
    /// </summary>
    [Serializable]
    public class DescriptionList
    {
        public List<string> Descriptions = new List<string>();
    }

    /// <summary>
    /// Description fragments of a hero, kept by LanguageManager.
    /// </summary>
    [Serializable]
    public class HeroTranslation : DescriptionList
    {
    }

    /// <summary>
    /// Description fragments of an item, kept by LanguageManager.
    /// </summary>
    [Serializable]
    public class ItemTranslation : DescriptionList
    {
    }
}
