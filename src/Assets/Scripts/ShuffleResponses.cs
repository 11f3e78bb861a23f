/*
 * Shuffles a conversation's reply choices in place each time the Dialogue System raises its
 * response-menu message, so the options show in a random order.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using System;

public class ShuffleResponses : MonoBehaviour
{
        /// <summary>
        /// Fisher–Yates shuffle. The integer Random.Range excludes its max, so slot i swaps with a
        /// slot from i to Length-1, which gives every order the same chance. An empty array skips
        /// the loop.
        /// </summary>
        void OnConversationResponseMenu(Response[] responses) {
        for (int i = 0; i < responses.Length; i++) {
            var response = responses[i];
            var randomIndex = UnityEngine.Random.Range(i, responses.Length);
            responses[i] = responses[randomIndex];
            responses[randomIndex] = response;
        }
    }
}
