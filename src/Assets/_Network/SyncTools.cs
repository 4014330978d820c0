using System;
using System.Collections;
using System.Linq;
using Assets._Client;
using Assets._Inventory;
using Assets._Network.Codes;
using Assets._Controllable.BasicEntity;
using Assets._Animations;
using ExitGames.Client.Photon;
using Pathfinding;
using UnityEngine;
using Time = UnityEngine.Time;
using Vector3 = UnityEngine.Vector3;

namespace Assets._Network
{
    public class SyncTools
    {
        #region DOM Aux
        //If is multiplayer, returns server time in milliseconds else return unity time in milliseconds
        public static int Time
        {
            // The result is truncated to int milliseconds, so 1.2345 s of unity time gives 1234.
            get { return (int)(Singleton<NetworkManager>.instance.isMultiplayer ? Singleton<NetworkManager>.instance.ServerTimeInMilliSeconds : UnityEngine.Time.time * 1000); }
        }
        //If is multiplayer, returns server time in seconds else return unity time in seconds
        public static float TimeInSeconds
        {
            get
            {
                return Singleton<NetworkManager>.instance.isMultiplayer ? Singleton<NetworkManager>.instance.ServerTimeInSeconds : UnityEngine.Time.time;
            }
        }

        /// <summary>
        /// Returns pos unchanged; time is ignored.
        /// </summary>
        public static Vector3 LerpPosition(Vector3 pos, object time)
        {
            return pos;
        }
        #endregion

        #region DOM Uid
        /// <summary>
        /// Genites a unique ID starging in 0, ex: [0, 1, 2, 3, 4, ...]; Not Threadsafe
        /// </summary>
        /// <param name="heroID">AbsAnimation Number</param>
        /// <param name="entityCount">Iteration</param>
        /// <returns></returns>
        public static int GenerateID(int heroID, int entityCount)
        {
            // Each pass multiplies en and heroID by 10 through (x*4 + x)*2, so heroID is shifted
            // left by as many decimal digits as needed to reach entityCount. Example: heroID 7,
            // entityCount 25 gives en 1 -> 10 -> 100 and heroID 7 -> 70 -> 700, result 725.
            int en = 1;
            while (en < entityCount)
            {
                // With entityCount 0 or 1 the loop never runs and the result is heroID +
                // entityCount, so the digit shifting starts only from 2 upward.
                en = ((en << 2) + en) << 1;
                heroID = ((heroID << 2) + heroID) << 1;
            }

            return heroID + entityCount;
        }

        /// <summary>
        /// Generate a unique id based in position for Teleports and Food
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static int GeneratePositionID(int entityId, Vector3 position)
        {
            // Keeps the magnitude remainder below 0.001 and scales it by 1e9, so the added offset
            // lies between 0 and 999999. Example: magnitude 12.3456789 gives remainder about
            // 0.0006789 and an offset of about 678900.
            return ((int)((position.magnitude % .001) * 1000000000)) + entityId;
        }
        #endregion

        #region DOM Format
        /// <summary>
        /// Creates a string representation of an EventData to facilitate debugging.
        /// </summary>
        /// <param name="photonEvent">EventData</param>
        /// <returns>string of the hashtable</returns>
        public static string Format(EventData photonEvent)
        {
            // The event code appears twice, once as its GameEvent name and once as the raw number.
            string it = "-- Incoming Event: " + (GameEvent)photonEvent.Code + "(" + photonEvent.Code + ") --\n";

            // Parameter key 245 holds the hashtable that is printed; events without it print only
            // the header line.
            if (photonEvent.Parameters.ContainsKey((byte)245))
            {
                ExitGames.Client.Photon.Hashtable data = photonEvent.Parameters[(byte)245] as ExitGames.Client.Photon.Hashtable;

                if (data != null)
                {
                    foreach (object key in data.Keys)
                    {
                        // Every key must be a boxed byte, or the cast throws.
                        it += "   " + (EntityProperty)((byte)key) + "(" + key + "): ";

                        // For AttackTarget the resolved entity text is added before the raw value, and
                        // then the raw id is printed again by the else branch below.
                        if ((byte)key == (byte)EntityProperty.AttackTarget)
                        {
                            IEntityControllable targetEntity = null;

                            // EntityManager may not exist yet; a null entity prints as "NULL, id:
                            // n".
                            if (EntityManager.instance != null)
                                targetEntity = EntityManager.instance.GetEntity((int)data[key]);

                            it += Format(targetEntity, (int)data[key]);
                        }

                        if ((byte)key == (byte)EntityProperty.State)
                            it += (EntityState)((byte)data[key]) + "(" + data[key] + ")\n";
                        else
                            it += data[key] + "\n";
                    }
                }
            }

            return it;
        }



        /// <summary>
        /// Creates a string representation of a Hashtable to facilitate debugging.
        /// </summary>
        /// <param name="data">Hashtable</param>
        /// <returns>string of the hashtable</returns>
        public static string Format(ExitGames.Client.Photon.Hashtable data)
        {
            string it = "-- Hashtable data --\n";

            if (data != null)
            {
                foreach (object key in data.Keys)
                {
                    it += "   " + (EntityProperty)((byte)key) + "(" + key + "): ";

                    if ((byte)key == (byte)EntityProperty.AttackTarget)
                    {
                        IEntityControllable targetEntity = null;

                        if (EntityManager.instance != null)
                            targetEntity = EntityManager.instance.GetEntity((int)data[key]);

                        it += Format(targetEntity, (int)data[key]);
                    }

                    if ((byte)key == (byte)EntityProperty.State)
                        it += (EntityState)((byte)data[key]) + "(" + data[key] + ")\n";
                    else
                        it += data[key] + "\n";
                }
            }

            return it;
        }

        /// <summary>
        /// Creates a string representation of a Hashtable to facilitate debugging.
        /// </summary>
        /// <param name="data">Hashtable</param>
        /// <returns>string of the hashtable</returns>
        public static string FormatCommandData(ExitGames.Client.Photon.Hashtable data)
        {
            string it = "-- Hashtable data --\n";

            if (data != null)
            {
                foreach (object key in data.Keys)
                {
                    it += "   " + CommandProperty.GetCommandName((byte)key) + "(" + key + "): ";

                    // The action name is written with no newline, so the raw value follows it on
                    // the same line.
                    if ((byte)key == CommandProperty.Action)
                        it += ((CommandAction)((byte)data[key])).ToString();

                    if ((byte)key == CommandProperty.ItemCategory)
                        it += ((Assets._Shop.ShopCategory)((byte)data[key])).ToString() + "(" + data[key] + ")\n";
                    else
                        it += data[key] + "\n";
                }
            }

            return it;
        }


        /// <summary>
        /// Creates a string representation of an OperationResponse to facilitate debugging.
        /// </summary>
        /// <param name="photonEvent">OperationResponse</param>
        /// <returns>string of the hashtable</returns>
        public static string Format(OperationResponse operationResponse)
        {
            // The OperationCode and ReturnCode are each printed twice in the same raw numeric
            // form.
            string it = "-- OperationResponse: " + operationResponse.OperationCode + "(" + operationResponse.OperationCode + ") --\n";
            it += "   ReturnCode: " + operationResponse.ReturnCode + "(" + operationResponse.ReturnCode + ") --\n";

            var parameters = operationResponse.Parameters;

            if (parameters != null)
            {
                // Parameter keys are iterated as bytes, and values are printed with their default
                // ToString.
                foreach (byte paramKey in parameters.Keys)
                {
                    it += "   " + paramKey + ": ";
                    it += parameters[paramKey] + "\n";
                }
            }

            return it;
        }

        #endregion

        #region DOM Path

        /// <summary>
        /// Converts a vector3 in the Int3 struct.
        /// </summary>
        /// <param name="int3"></param>
        /// <returns></returns>
        public static Vector3 Int3ToVector3(Int3 int3)
        {
            // Int3 stores positions in thousandths of a unit, so x = 1500 gives 1.5f.
            return new Vector3((float)int3.x / 1000, (float)int3.y / 1000, (float)int3.z / 1000);
        }

        /// <summary>
        /// Converts a vector3 in the Int3 struct.
        /// </summary>
        /// <param name="int3"></param>
        /// <returns></returns>
        public static Int3 Vector3ToInt3(Int3 int3)
        {
            // Multiplies each component of the given Int3 by 1000; no Vector3 is taken in.
            return new Int3((int)int3.x * 1000, (int)int3.y * 1000, (int)int3.z * 1000);
        }
        #endregion

        #region DOM DebugTools

        /// <summary>
        /// Generates a pretty print for an ineity, used for debug;
        /// </summary>
        /// <param name="entity">IEntityControllable</param>
        /// <param name="id">Targeted Entity Id</param>
        /// <returns></returns>
        public static string Format(IEntityControllable entity, int id)
        {
            if (entity == null)
                return "NULL, id: " + id + "\n";

            return entity.ToString();
        }

        /// <summary>
        /// generates a list for all entities
        /// </summary>
        /// <returns></returns>
        public static ExitGames.Client.Photon.Hashtable GetHashtable()
        {
            var hashtable = new ExitGames.Client.Photon.Hashtable();
            foreach (var entity in EntityManager.instance.GetAllEntities())
            {
                // Maps each entity Id to its hash string so another peer can compare the table
                // with VerifyIntegrity.
                hashtable[entity.Id] = entity.GetUniqueHash();
            }
            return hashtable;
        }

        /// <summary>
        /// Check all entities in data integrity
        /// </summary>
        public static void VerifyIntegrity(ExitGames.Client.Photon.Hashtable data)
        {
            Debug.Log("Verifying Game Integrity..");
            var stringComparer = StringComparer.OrdinalIgnoreCase;
            foreach (var entity in EntityManager.instance.GetAllEntities())
            {
                var myHash = entity.GetUniqueHash();
                // Ids missing from data are skipped, and the hashes are compared ordinal and
                // case-insensitively.
                if (data.ContainsKey(entity.Id) && !stringComparer.Equals(myHash, (string)data[(object)entity.Id]))
                {
                    Debug.LogError("Desync in: " + entity + "; " + myHash + " != " + (string)data[(object)entity.Id]);
                }
            }
        }

        /// <summary>
        /// Check all entities disapearing
        /// </summary>
        public static void DetectAnomalies()
        {
            // Reports entities whose Life is below 1 but which are not in the Dead state.
            var entitiesWors = EntityManager.instance.GetAllEntities().Where(entity => entity.Life < 1 && entity.State != EntityState.Dead);
            foreach (var entity in entitiesWors)
            {
                Debug.LogWarning("Entity dying: " + entity + "; life: " + entity.Life.ToString("0.00000000") + "; state: " + entity.State);
            }
        }

        /// <summary>
        /// Creates a string representation of a Hashtable to facilitate debugging.
        /// </summary>
        /// <param name="data">Hashtable</param>
        /// <returns>string of the hashtable</returns>
        public static string FormatAction(ExitGames.Client.Photon.Hashtable data)
        {
            string it = "-- Action data --\n";

            if (data != null)
            {
                foreach (object key in data.Keys)
                {
                    it += "   " + (ActionProperty)((byte)key) + "(" + key + "): ";

                    if ((byte)key == (byte)ActionProperty.AttackTarget)
                    {
                        IEntityControllable targetEntity = null;

                        if (EntityManager.instance != null)
                            targetEntity = EntityManager.instance.GetEntity((int)data[key]);

                        it += Format(targetEntity, (int)data[key]);
                    }
                    else
                        it += data[key] + "\n";
                }
            }

            return it;
        }
        #endregion

        #region DOM Sync Tools
        /// <summary>
        /// Byte values of these commands are part of the message format, so existing numbers must
        /// keep their values.
        /// </summary>
        public enum SyncToolsCommand : byte
        {
            SyncCheck = 0,
            BreakGame = 1,
            StopGame = 2,
            ChangeSpeed = 3,
            StartGame = 4,
            PingTest = 5,
            PingTestWithLag = 6,
            PingAnswer = 7,
            PingAnswerWithLag = 8
        }

        public static float pingStartTime;

        public static IEnumerator ChangeSpeed(float delay, float speed)
        {
            yield return new WaitForSeconds(delay);
            // Changes timeScale for this client only, after a delay counted in scaled seconds.
            UnityEngine.Time.timeScale = speed;
            Debug.Log("Speed changed to " + speed);
        }

        public static IEnumerator BreakGame(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Pauses the editor; in a built player this call has no effect.
            Debug.Break();
        }
        #endregion
    }
}
