/*
 * Provides a review entry point whose constructor and RequestReview both have empty bodies.
 */
using UnityEngine;

namespace AlreNor.Services.MetaGame.Rating {
    public class NativeReviewRequest {
        public NativeReviewRequest() { }

        public static void RequestReview() { }
    }
}
