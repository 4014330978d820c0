/*
 * Shared opaque Color32 values (alpha 255) for out-of-game UI; the fields are public static and
 * not readonly, so a reassignment is seen by every reader.
 */
using Assets._Client;
using UnityEngine;


namespace Assets._Common
{
    public static class OutGameColor
    {
        //Regular Colors

        public static Color32 redColor = new Color32(162, 2, 2, 255);
        public static Color32 greenColor = new Color32(10, 108, 34, 255); 
        public static Color32 yellowColor = new Color32(220, 204, 0, 255);
        public static Color32 blueColor = new Color32(37, 35, 171, 255); 
        public static Color32 purpleColor = new Color32(99, 20, 185, 255); 
        public static Color32 blackColor = new Color32(0, 0, 0, 255); 
        public static Color32 grayColor = new Color32(97, 97, 97, 255);
        public static Color32 orangeColor = new Color32(228, 94, 0, 255);
    }
}
