/*
 * Tracks a position in an array of weight levels; AdWatched moves forward one level per call and
 * stops at the last, so with three levels the index goes 0, 1, 2, 2.
 */
using System.Collections.Generic;
using UniRx;

public class WeightState<T> {
    public List<WeightedObject<T>>[] weights;
    public ReactiveProperty<int> currentIndex = new ReactiveProperty<int>(0);

    public void AdWatched() {
        int increment = currentIndex.Value >= weights.Length - 1 ? 0 : 1;

        if (increment > 0) {
            ++currentIndex.Value;
        }
    }

    public List<WeightedObject<T>> CurrentWeights() {
        return weights[currentIndex.Value];
    }
}
