// Stand-in for SlimDX (Direct3D 9), which cannot run here: only the members that ElsaNex.Win32
// calls, written from those callers, drawing with System.Drawing into the device window.
namespace SlimDX
{
    /// <summary>
    /// A 4 x 4 matrix for row vectors, as Direct3D uses them: v' = v * M.
    /// </summary>
    public struct Matrix
    {
        public static Matrix Identity
        {
            get
            {
                Matrix Result = new Matrix(new float[4, 4]);

                for (int i = 0; i < 4; i++)
                {
                    Result.Values[i, i] = 1;
                }

                return Result;
            }
        }

        private Matrix(float[,] Values)
        {
            this.Values = Values;
        }

        /// <summary>
        /// Maps Left to -1 and Right to 1 in X, Bottom to -1 and Top to 1 in Y, and ZNear to 0
        /// and ZFar to 1 in Z.
        /// </summary>
        public static Matrix OrthoOffCenterLH(float Left, float Right, float Bottom, float Top, float ZNear, float ZFar)
        {
            Matrix Result = Identity;
            Result.Values[0, 0] = 2 / (Right - Left);
            Result.Values[1, 1] = 2 / (Top - Bottom);
            Result.Values[2, 2] = 1 / (ZFar - ZNear);
            Result.Values[3, 0] = (Left + Right) / (Left - Right);
            Result.Values[3, 1] = (Top + Bottom) / (Bottom - Top);
            Result.Values[3, 2] = ZNear / (ZNear - ZFar);
            return Result;
        }

        public static Matrix operator *(Matrix First, Matrix Second)
        {
            Matrix Result = new Matrix(new float[4, 4]);

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        Result.Values[i, j] += First.Values[i, k] * Second.Values[k, j];
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// The point (X, Y, Z, 1) times this matrix, divided by its W.
        /// </summary>
        internal Vector3 TransformCoordinate(Vector3 Point)
        {
            float[] Result = new float[4];

            for (int j = 0; j < 4; j++)
            {
                Result[j] = Point.X * Values[0, j] + Point.Y * Values[1, j] + Point.Z * Values[2, j] + Values[3, j];
            }

            return new Vector3(Result[0] / Result[3], Result[1] / Result[3], Result[2] / Result[3]);
        }

        private readonly float[,] Values;
    }
}
