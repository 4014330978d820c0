/*
 * Builds a scrolling list of champion cards. Each AddChampion adds a card prefab to the scroll
 * panel, keeps the card in _championCards and sets it up with the hero values.
 */
using System.Collections.Generic;

namespace _GUI._Daikon.Menu.Champion
{
    public class UIChampionMenuCardsList : UnityEngine.MonoBehaviour 
    {
        #region Public

        public dfScrollPanel ScrollList;
        public UIChampionMenuCard ChampionMenuCardPrefab;
        #endregion

        #region Private

        private readonly List<UIChampionMenuCard> _championCards = new List<UIChampionMenuCard>();

        #region CODE

        #region Public

        public void AddChampion(HeroInitValues heroInitValues)
        {
            var prefab = ScrollList.AddPrefab(ChampionMenuCardPrefab.gameObject);
            // The prefab must carry a UIChampionMenuCard component. The card is added to the list
            // before Setup runs.
            var item = prefab.gameObject.GetComponent<UIChampionMenuCard>();
            _championCards.Add(item);
            item.Setup(heroInitValues);
        }
      
        #endregion

        #region Private

        #endregion

        #endregion


        #endregion
    }
}
