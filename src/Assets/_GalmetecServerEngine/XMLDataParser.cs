using Assets.AstarPathfindingProject.Plugins.JsonFx.Extensions;
using UnityEngine;

namespace Assets._GalmetecServerEngine
{
   /// <summary>
   /// Reads the game's init data into InitDataManager.ModelsContainer and writes it back. The
   /// JSON has the shape of ModelsContainer and the classes it holds, through the game's JsonFx
   /// settings.
   /// </summary>
   public class XMLDataParser
    {
       /// <summary>
       /// Whatever the source, the data is the same JSON; it replaces the whole container.
       /// </summary>
       public XMLDataParser(string data, LoadInitDataType loadDataType)
       {
           InitDataManager.ModelsContainer = JsonFXExtensions.ToObject<ModelsContainer>(data);
           Debug.Log("Init data loaded (" + loadDataType + ")");
       }

       public static string ExportAllInitDataToModelsContainer()
       {
           return JsonFXExtensions.ToJson(InitDataManager.ModelsContainer);
       }
    }
}
