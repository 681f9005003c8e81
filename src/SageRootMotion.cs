/*
 * Holds fixed root-motion samples for five of Sage Naruto's animations in a static dictionary
 * keyed by animation name. Nothing here computes anything; it only stores the samples and their
 * rate. Each float array is a flat run of triples, one triple per sampled frame, so frame k sits
 * at indices 3k, 3k+1 and 3k+2. A time t in seconds maps to frame t × framesPerSecond. Dividing an
 * array's length by three gives its frame count: cmb01 holds 126 values, which is 42 frames, or
 * 1.4 seconds at 30 per second. A lookup past the last frame falls outside the array, so readers
 * have to bound the index. The field is readonly, but only its reference is fixed; the arrays can
 * still be changed in place.
 */
using System.Collections.Generic;
using UnityEngine;
using RoR2;
using RoR2.EntityLogic;

namespace NarutoSageMod.Survivors.NarutoSage
{
    // Root motion sampled from Sage Naruto's animations, keyed by animation name.
    // Each array holds three values per sampled frame, at framesPerSecond.
    public static class SageRootMotion
    {
        /// <summary>
        /// Converts seconds to a frame index. For example, 0.1 seconds is frame 3, and its triple
        /// in cmb01 is 0.237, 0.294, 0.
        /// </summary>
        public const float framesPerSecond = 30f;

        /// <summary>
        /// The arrays have different lengths; cmb20, for example, holds 96 values, which is 32
        /// frames. In cmb01, cmb02 and skl1_atk1, the values climb over the early frames and then
        /// repeat one triple to the end, and cmb02's second value stays at or below zero. In cmb20
        /// only the third value changes: it is zero for frames 0 to 6, 0.667 at frame 7, and peaks
        /// at 2.142 around frames 20 to 22 before ending at 1.892. In spl1_cut only the first value
        /// changes: it holds 0.186 from frame 19, peaks at 0.678 at frame 34 and is back to zero by
        /// frame 41.
        /// </summary>
        public static readonly Dictionary<string, float[]> paths = new Dictionary<string, float[]>
        {
            {
            "cmb01",
            new float[]
            {
                -0f, -0f, 0f, 0.033f, 0.043f, 0f, 0.119f, 0.152f, 0f, 0.237f, 0.294f, 0f, 0.366f, 0.437f, 0f,
                0.486f, 0.548f, 0f, 0.633f, 0.621f, 0f, 0.791f, 0.666f, 0f, 0.865f, 0.682f, 0f, 0.865f, 0.682f, 0f,
                0.865f, 0.682f, 0f, 0.871f, 0.682f, 0f, 0.886f, 0.682f, 0f, 0.906f, 0.682f, 0f, 0.93f, 0.682f, 0f,
                0.954f, 0.682f, 0f, 0.975f, 0.682f, 0f, 0.99f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f,
                0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f,
                0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f,
                0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f,
                0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f,
                0.996f, 0.682f, 0f, 0.996f, 0.682f, 0f
            }
            },
            {
            "cmb02",
            new float[]
            {
                -0f, -0f, 0f, 0.003f, -0.001f, 0f, 0.016f, -0.007f, 0f, 0.042f, -0.018f, 0f, 0.085f, -0.036f, 0f,
                0.181f, -0.137f, 0f, 0.321f, -0.261f, 0f, 0.514f, -0.285f, 0f, 0.874f, -0.366f, 0f, 1.056f, -0.555f, 0f,
                1.128f, -0.56f, 0f, 1.18f, -0.562f, 0f, 1.226f, -0.57f, 0f, 1.272f, -0.616f, 0f, 1.299f, -0.665f, 0f,
                1.305f, -0.678f, 0f, 1.307f, -0.684f, 0f, 1.308f, -0.687f, 0f, 1.311f, -0.691f, 0f, 1.318f, -0.701f, 0f,
                1.345f, -0.718f, 0f, 1.396f, -0.742f, 0f, 1.458f, -0.768f, 0f, 1.518f, -0.791f, 0f, 1.564f, -0.808f, 0f,
                1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f,
                1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f,
                1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f,
                1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f,
                1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f,
                1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f, 1.582f, -0.814f, 0f
            }
            },
            {
            "cmb20",
            new float[]
            {
                -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f,
                -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0.667f, -0f, -0f, 0.903f, -0f, -0f, 1.103f,
                -0f, -0f, 1.272f, -0f, -0f, 1.415f, -0f, -0f, 1.537f, -0f, -0f, 1.65f, -0f, -0f, 1.759f,
                -0f, -0f, 1.861f, -0f, -0f, 1.953f, -0f, -0f, 2.031f, -0f, -0f, 2.09f, -0f, -0f, 2.129f,
                -0f, -0f, 2.142f, -0f, -0f, 2.142f, -0f, -0f, 2.142f, -0f, -0f, 2.141f, -0f, -0f, 2.141f,
                -0f, -0f, 2.138f, -0f, -0f, 2.11f, -0f, -0f, 2.049f, -0f, -0f, 1.977f, -0f, -0f, 1.917f,
                -0f, -0f, 1.892f, -0f, -0f, 1.892f
            }
            },
            {
            "skl1_atk1",
            new float[]
            {
                -0f, -0f, 0f, 0.058f, -0f, 0f, 0.191f, -0f, 0f, 0.342f, -0f, 0f, 0.452f, -0f, 0f,
                0.513f, -0f, 0f, 0.56f, -0f, 0f, 0.599f, -0f, 0f, 0.634f, -0f, 0f, 0.67f, -0f, 0f,
                0.713f, -0f, 0f, 0.767f, -0f, 0f, 0.838f, -0f, 0f, 0.927f, -0f, 0f, 1.033f, -0f, 0f,
                1.149f, -0f, 0f, 1.271f, -0f, 0f, 1.396f, -0f, 0f, 1.519f, -0f, 0f, 1.635f, -0f, 0f,
                1.74f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f,
                1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f,
                1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f,
                1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f,
                1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f,
                1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f,
                1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f,
                1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f, 1.805f, -0f, 0f
            }
            },
            {
            "spl1_cut",
            new float[]
            {
                -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f,
                -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f,
                -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f,
                -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, 0.186f, -0f, 0f,
                0.186f, -0f, 0f, 0.186f, -0f, 0f, 0.186f, -0f, 0f, 0.186f, -0f, 0f, 0.186f, -0f, 0f,
                0.186f, -0f, 0f, 0.186f, -0f, 0f, 0.259f, -0f, 0f, 0.422f, -0f, 0f, 0.587f, -0f, 0f,
                0.666f, -0f, 0f, 0.672f, -0f, 0f, 0.676f, -0f, 0f, 0.677f, -0f, 0f, 0.678f, -0f, 0f,
                0.661f, -0f, 0f, 0.614f, -0f, 0f, 0.539f, -0f, 0f, 0.327f, -0f, 0f, 0.148f, -0f, 0f,
                0.047f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f,
                -0f, -0f, 0f, -0f, -0f, 0f
            }
            },
        };
    }
}
