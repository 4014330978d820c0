using UnityEngine;

namespace Assets._Controllable._EntityPreferences
{
    public class LifeManaPreference : SimplePreference
    {
        /// <summary>
        /// baseValue is kept as maxBaseVal - lostValue.
        /// </summary>
        private float maxBaseVal;
        private float lostValue;

        /// <summary>
        /// Создает новый LifeManaPreference объект
        /// </summary>
        /// <param name="maxBaseValue">Максимальное базовое значение для LifeManaPreference объекта, используется для перерасчета baseValue</param>
        public LifeManaPreference(float maxBaseValue) : base(maxBaseValue)
        {
            maxBaseVal = maxBaseValue;
            lostValue = 0;
            // Starts full, with nothing lost.
            baseValue = maxBaseVal;
        }

        /// <summary>
        /// Итоговое значение хп\маны
        /// возвращает сумму baseValue, itemsValue, boostValue
        /// </summary><remarks>итоговое значение не может быть выше, чем maxBaseValue, т.е. если, например, 
        /// (baseValue + boostValue + itemsValue) = 300 при maxBaseValue = 200, то итоговое (FullValue) = 200
        /// </remarks>
        public override float FullValue
        {
            get
            {
                BoostCheck(); //проверяем бустовый пул на время действия одного/нескольких/всех бустов
                // The cap adds boosts and items to the max. For example, max 200 with lost -50
                // gives base 250, which is clamped to 200 when boosts and items are 0.
                return Mathf.Clamp(baseValue + boostValue + itemsValue, 0, maxBaseVal + boostValue + itemsValue);
            }
        }

        /// <summary>
        /// Максимальное базовое значение, с которым может выдать данное значение FullValue
        /// </summary>
        public float MaxBaseValue
        {
            get { return maxBaseVal; }
            set
            {
                maxBaseVal = value;
                // The amount lost is kept. For example, max 200 with lost 50 gives 150, and
                // raising max to 250 gives 200.
                baseValue = maxBaseVal - lostValue;
            }
        }
        /// <summary>
        /// Максимальное итоговое значение, с которым может выдать поле FullValue
        /// </summary>
        public float MaxFullValue
        {
            get
            {
                BoostCheck(); //проверяем бустовый пул на время действия одного/нескольких/всех бустов
                return maxBaseVal + boostValue + itemsValue;
            }
        }

        /// <summary>
        /// Не использовать!
        /// </summary>
        /// <remarks>используйте поле LostValue</remarks>
        public override float BaseValue
        {
            get { return baseValue; }
            // The value is ignored; base changes only through LostValue or MaxBaseValue.
            set { Debug.LogWarning("Unable to SET BASE value for LifeManaPreference, please use Set LostValue"); }
        }
        /// <summary>
        /// Сколько хп\маны потеряно
        /// </summary>
        public float LostValue
        {
            get { return lostValue; }
            set
            {
                lostValue = value;
                // The cap includes boosts and items. For example, max 200, boost 20 and items 10
                // allow lost 230, giving base -30. No lower bound applies, so a negative loss
                // raises base above max.
                if (lostValue > MaxFullValue)
                    lostValue = MaxFullValue;
                baseValue = maxBaseVal - lostValue;
            }
        }
    }
}
