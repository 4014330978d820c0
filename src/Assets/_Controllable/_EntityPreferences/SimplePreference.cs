using System;
using System.Collections.Generic;
using UnityEngine;
namespace Assets._Controllable._EntityPreferences
{
    /// <summary>
    /// Любая хар-ка человека (скорость, урон и т.д.), её значения могут меняться за счет эффектов (наложенные\убранные эффекты)
    /// </summary>
    public class SimplePreference
    {
        // Базовое значение предпочтения
        protected float baseValue;
        // Значение предпочтения за счет вещей.
        protected float itemsValue;
        // Значения предпочтений за эффекты
        protected List<EntityBoost> boosts;
        // Итоговое значение бустов
        protected float boostValue;
        /// <summary>
        /// Optional; while null, every logger call below is skipped.
        /// </summary>
        public SimplePreferenceLogger logger;

        /// <summary>
        /// Создает новый объект
        /// </summary>
        /// <param name="baseValue"></param>
        public SimplePreference(float baseValue)
        {
            this.baseValue = baseValue;
            // Boosts stay sorted by DeactivationTime, earliest first. BoostCheck only ever
            // inspects index 0 and relies on this order.
            this.boosts = new List<EntityBoost>();
        }
        /// <summary>
        /// Добавляет новый буст
        /// </summary>
        /// <param name="boost"></param>
        public virtual void AddBoost(EntityBoost boost)
        {
            if (boost == null) {
                Debug.LogWarning("Added boost is NULL!");
                return;
            }

            if (logger != null) {
                if (boosts.Count == 0)
                    logger.OnFirstBoostAdded();
                // Reading FullValue runs BoostCheck, so expired boosts are dropped before the new
                // boost is added.
                logger.OnPreeBoostAdded(this.FullValue);
            }
            int oldStackCount = 0;
            bool deletedOldBoost = false;
            //пробуем найти эффект с тем же id, если такой есть то удаляем и добавляем новый
            // для сохранения порядка бустов в списке.
            for (int i = 0; i < boosts.Count; i++) {
                if (boosts[i].id == boost.id) {
                    // A boost with the same id is replaced by the new instance, keeping its stack
                    // count.
                    oldStackCount = boosts[i].stackCount;
                    boosts.RemoveAt(i);
                    deletedOldBoost = true;
                    break;
                }
            }
            // Restart runs before the index search so the insertion point uses the restarted
            // DeactivationTime.
            boost.Restart();
            // For example, old stack 2 with max 3 gives 3, and at 3 it stays 3. A maxStackCount of
            // 0 makes the boost contribute nothing.
            boost.stackCount = Mathf.Min(oldStackCount + 1, boost.maxStackCount);
            //Для новой записи находим индекс в листе
            int newIndex = 0;
            for (; newIndex < boosts.Count; newIndex++) {
                // Because of >=, a new boost goes before existing ones that end at the same time.
                if (boosts[newIndex].DeactivationTime >= boost.DeactivationTime)
                    break;
            }
            boosts.Insert(newIndex, boost);
            //Если до этого удалялся буст, то нужно весь бустовый пул рекалковать
            //чтобы правильно вычислить итоговый буст.
            if (deletedOldBoost)
                RecalculateBoost();
            else {
                // Adding incrementally is only correct when no old contribution was removed. For
                // example, val 5 at stack 2 adds 10.
                boostValue += (boost.val * boost.stackCount);
                FireOnPreferenceBoostRecalculated();
            }
            if (logger != null) {
                logger.OnAfterBoostAdded(baseValue, this.FullValue, boost);
            }
        }


        /// <summary>Убирает буст</summary>
        /// <param name="boost"></param>
        public virtual void RemoveBoost(EntityBoost boost)
        {
            if (boost == null) {
                Debug.LogWarning("Removed boost is NULL!");
                return;
            }
            if (logger != null)
                logger.OnPreeBoostRemoved(this.FullValue);
            for (int i = 0; i < boosts.Count; i++) {
                if (boosts[i].id != boost.id) continue;
                EntityBoost removed = boosts[i];
                boosts.RemoveAt(i);
                // Only a matching id recalculates. With no match, nothing changes, no event fires,
                // and the logger gets the pre call with no matching after call.
                RecalculateBoost();
                if (logger != null) {
                    logger.OnAfterBoostRemoved(baseValue, this.FullValue, removed);
                }
                break;
            }
        }

        /// <summary>
        /// Очищает все баффы
        /// </summary> 
        public virtual void ClearBoosts()
        {
            // This swaps in a new list, so lists already taken from Boosts keep the old entries.
            // No recalculation event or onBoostEnded is raised.
            boosts = new List<EntityBoost>();
            boostValue = 0;
        }

        /// <summary>
        /// Функция сравнения усилений
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        protected static int CompareBoosts(EntityBoost a, EntityBoost b)
        {
            // Orders by earliest DeactivationTime first, the same order AddBoost maintains.
            if (b.DeactivationTime == a.DeactivationTime)
                return 0;
            else
                return a.DeactivationTime.CompareTo(b.DeactivationTime);
        }

        /// <summary>
        /// Rebuilds the sum from scratch. For example, val 5 at stack 2 plus val -3 at stack 1
        /// gives 7.
        /// </summary>
        protected internal virtual void RecalculateBoost()
        {
            this.boostValue = 0;
            foreach (var boost in boosts) {
                this.boostValue += (boost.val * boost.stackCount);
            }
            FireOnPreferenceBoostRecalculated();
        }
        /// <summary>
        /// Event который срабатывает при изменении влияние бустов на значение стата
        /// </summary>
        public event Action<SimplePreference> onPreferenceBoostRecalculated;


        protected void FireOnPreferenceBoostRecalculated()
        {
            if (onPreferenceBoostRecalculated != null)
                onPreferenceBoostRecalculated(this);
        }

        /// <summary>
        /// Event который срабатывает в тот момент когда значение бустинга приходит нулевым!
        /// </summary>
        public event Action onBoostEnded;
        /// <summary>
        /// Функция проверяет окончание действия бустов, и если срок бустов вышел, то он удаляется с пересчетом.
        /// Эта функция вызывается перед каждым получением статы, для того, чтобы изначально проверить подошел ли к концу буст.
        /// Если буст закончился, то пересчитавается общий буст (boostValue)
        /// </summary>

        public void BoostCheck()
        {
            // Strict <, so a boost ending exactly at Time.time still counts for this frame.
            if (boosts.Count > 0 && boosts[0].DeactivationTime < Time.time) {
                if (logger != null) {
                    while (boosts.Count > 0 && boosts[0].DeactivationTime < Time.time) {
                        // Uses the raw sum instead of FullValue, which would call BoostCheck
                        // again.
                        logger.OnPreeBoostRemoved(baseValue + boostValue + itemsValue);
                        EntityBoost removed = boosts[0];
                        boosts.RemoveAt(0);
                        // Recalculating per removal lets the logger see each intermediate value.
                        // It also fires onPreferenceBoostRecalculated once per expired boost here,
                        // but only once in the branch below.
                        RecalculateBoost();
                        logger.OnAfterBoostRemoved(baseValue, baseValue + boostValue + itemsValue, removed);
                    }
                    if (boosts.Count == 0) {
                        // onBoostEnded fires only when expiry empties the list, not from
                        // RemoveBoost or ClearBoosts.
                        if (onBoostEnded != null)
                            onBoostEnded();
                        logger.OnLastBoostRemoved();
                    }
                }
                else {
                    while (boosts.Count > 0 && boosts[0].DeactivationTime < Time.time) {
                        boosts.RemoveAt(0);
                    }
                    RecalculateBoost();
                    if (boosts.Count == 0)
                        if (onBoostEnded != null)
                            onBoostEnded();
                }
            }
        }
        /// <summary>
        /// Значение этого поля заменяется на входящие значение baseValue
        /// </summary>
        public virtual float BaseValue
        {
            get { return baseValue; }
            set { baseValue = value; }
        }
        /// <summary>
        /// Значение этого поля заменяется на входящие значение itemsValue
        /// </summary>
        public virtual float ItemsValue
        {
            get { return itemsValue; }
            set { itemsValue = value; }
        }
        /// <summary>
        /// возвращает сумму baseValue, itemsValue, boostValue
        /// </summary>
        public virtual float FullValue
        {
            get
            {
                // Every read can remove boosts and raise events.
                BoostCheck(); //проверяем бустовый пул на время действия одного/нескольких/всех бустов
                return baseValue + boostValue + itemsValue;
            }
        }
        /// <summary>
        /// Бустовый пул
        /// (то, какие объекты влияют)
        /// </summary>
        public List<EntityBoost> Boosts
        {
            // Returns the live list. Edits made through it skip the sorting and leave boostValue
            // stale.
            get { return boosts; }
        }
        /// <summary>
        /// Общее значение всех бустов, которые в данный момент действуют
        /// </summary>
        public virtual float BoostValue
        {
            // Does not run BoostCheck, so it may still include expired boosts until FullValue is
            // read.
            get { return boostValue; }
        }
    }
}
