/*
 * Converts positions and rotations between the web form, held in Float4 with angles in radians,
 * and Unity's Vector3 and Quaternion in degrees. Positions swap x and z in both directions.
 * Rotations turn each angle into degrees, negate it and build a Quaternion from separate per-axis
 * Euler rotations multiplied in a fixed order. The quaternion variants differ only in axis order,
 * the sign of y, or an extra yaw of ±90° or 180°, so callers must pick the one that matches their
 * source data.
 */
using CaldaDor.DataModel;
using UnityEngine;
using CaldaDor;
using RenraVo.SimpleUi.Controls;

namespace CaldaDor
{
    public class CoordSysConvMath
    {
        #region conversion from webrot vector to unity pitch/roll
        //https://math.stackexchange.com/questions/687964/getting-euler-tait-bryan-angles-from-quaternion-representation
        public static Vector3 fromWebRotToUnityPitchRoll(Float4 webRot)
        {
            // The quaternion is built first and then read back through Unity eulerAngles, which
            // are normalized to 0..360, before x is negated and y is offset by 180. Example: with
            // all web angles at 0, the built yaw is 180°. It reads back as 180, so the result y is
            // 360, which faces the same way as 0.
            Vector3 webEuler = fromWebToUnityQuat(webRot).eulerAngles;
            webEuler.x = -webEuler.x;
            webEuler.y = 180 + webEuler.y;
            return webEuler;
        }
        #endregion

        #region conversion from web animation rot to unity animation rot

        /// <summary>
        /// Flipping y here cancels the negation inside fromWebToUnityQuat2, so animation yaw ends
        /// up as +y in degrees.
        /// </summary>
        public static Quaternion fromWebToUnityAnimQuat(Float4 rotI)
        {
            //negate y-value
            rotI.y = -rotI.y;
            
            return fromWebToUnityQuat2(rotI);
        }

        #endregion

        private static Quaternion fromWebToUnityQuat(Float4 webRot)
        {
            Vector3 webEuler = fromWebRotToUnityEuler(webRot);
            
            // The product order matters because quaternion multiplication is not commutative, and
            // this order is the reverse of the one in fromWebToUnityQuat2.
            Quaternion pitchRotQuad = Quaternion.Euler(webEuler.x, 0, 0);
            Quaternion yawRotQuad = Quaternion.Euler(0, webEuler.y, 0);
            Quaternion rollQuad = Quaternion.Euler(0, 0, webEuler.z);
            
            Quaternion totalQuad = pitchRotQuad * yawRotQuad * rollQuad;
            return totalQuad;
        }

        private static Vector3 fromWebRotToUnityEuler(Float4 webRot)
        {
            // Radians become degrees, x and z are negated, and y is mirrored around 180. Example:
            // web y = π/2 gives 180 − 90 = 90°.
            return new Vector3()
            {
                x = -(webRot.x * Mathf.Rad2Deg),
                y = 180 - webRot.y * Mathf.Rad2Deg,
                z = -(webRot.z * Mathf.Rad2Deg)
            }; 
        }

        public static Vector3 fromWebToUnityPos(Float4 webPos) 
        {
            // Swaps x and z and keeps y. fromUnityToWebPos is its exact inverse, so (1,2,3) maps
            // to (3,2,1) and back again.
            return new Vector3(webPos.z, webPos.y, webPos.x);
        }

        public static Float4 fromUnityToWebPos(Vector3 unityPos)
        {
            // The fourth Float4 component is not used for positions and is set to 0.
            return new Float4(unityPos.z, unityPos.y, unityPos.x, 0);
        }

        public static Quaternion fromWebToUnityQuat3(Float4 webRot)
        {
            // Applies an extra 90° yaw on the right of the base conversion. fromWebToUnityQuat4
            // does the same with −90°.
            return fromWebToUnityQuat2(webRot) * Quaternion.Euler(0,90,0);
        }
        
        internal static Quaternion fromWebToUnityQuat4(Float4 webRot)
        {
            return fromWebToUnityQuat2(webRot) * Quaternion.Euler(0, -90, 0);
        }

        public static Float4 fromUnityToWebQuat(Quaternion unityRot) 
        {
            // Swaps the quaternion's x and y components before reading Euler angles. The angles
            // are then turned into radians with their sign flipped and reordered into the web
            // vector as z, x, y.
            unityRot = new UnityEngine.Quaternion(unityRot.y, unityRot.x, unityRot.z, unityRot.w);
            Vector3 unityEulerAngles = unityRot.eulerAngles;
            unityEulerAngles *= -Mathf.Deg2Rad;
            return new Float4(unityEulerAngles.z, unityEulerAngles.x, unityEulerAngles.y, 0);
        }

        public static Quaternion fromWebToUnityQuat2(Float4 webRot)
        {
            // Web z feeds the pitch and web x feeds the roll, which matches the x/z swap used for
            // positions. All three angles are negated and turned into degrees.
            var x = -1*webRot.z * Mathf.Rad2Deg;
            var y = -1*webRot.y * Mathf.Rad2Deg;
            var z = -1*webRot.x * Mathf.Rad2Deg;
            
            Quaternion pitchRotQuad = Quaternion.Euler(x, 0, 0);
            Quaternion yawRotQuad = Quaternion.Euler(0, y, 0);
            Quaternion rollQuad = Quaternion.Euler(0, 0, z);
            
            Quaternion totalQuad = rollQuad * yawRotQuad * pitchRotQuad;
            return totalQuad;
        }

        public static Quaternion fromXmpToUnityRotQuad(Vector3 xmpRotation)
        {
            // The fixed 180° yaw sits on the left of the product, so it is applied in the parent
            // frame after the xmp rotation. The input angles are in radians.
            var rotFix = Quaternion.Euler(0, 180, 0);
            return rotFix * Quaternion.Euler(xmpRotation * Mathf.Rad2Deg);
        }
    }
}
