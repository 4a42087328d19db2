/*
 * Scrolls water by writing _WaveOffset each frame as the material's wave speeds times a phase that
 * runs from 0 to 1 and wraps. The phase rate is the material's _WaveScale times a random 0.05 to
 * 0.1 picked in Awake. The shared material is changed, so every renderer using it moves too.
 */
using System;
using UnityEngine;

namespace UnityStandardAssets.Water
{
    [ExecuteInEditMode]
    public class WaterBasic : MonoBehaviour
    {
        private Material mat;

		private Vector4 waveSpeed;
		private float waveScale;

		private float currentTime;

		void Awake()
		{
			Renderer r = GetComponent<Renderer>();
			mat = r.sharedMaterial;

			waveSpeed = mat.GetVector("WaveSpeed");
			waveScale = mat.GetFloat("_WaveScale");
			waveScale *= UnityEngine.Random.Range(0.05f, 0.1f);

			currentTime = 0;
		}

		void Update()
		{
			// Limit currentTime overhead
			currentTime += Time.deltaTime * waveScale;

			// Resets to 0 instead of subtracting 1, so overshoot is dropped and the offset jumps
			// back to its start.
			if (currentTime >= 1)
				currentTime = 0;

			// Calculate water offset
			Vector4 waveOffset = new Vector4(
				waveSpeed.x * currentTime,
				waveSpeed.y * currentTime,
				waveSpeed.z * currentTime,
				waveSpeed.w * currentTime);

			mat.SetVector("_WaveOffset", waveOffset);
		}
    }
}
