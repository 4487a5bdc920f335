using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicMath
    {
        // the value's magnitude with the sign of sign
        public static float SetSign(float value, float sign)
        {
            return Mathf.Abs(value) * Mathf.Sign(sign);
        }
    }
}
