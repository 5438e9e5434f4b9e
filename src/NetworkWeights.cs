/*
 * Reads per-level ad network weights from a tab-separated resource and draws a network at random
 * in proportion to its weight. parseLevels drops the first row, reads the next as network names,
 * and turns each later row into one weighted list, which AllotObject then draws from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NetworkWeights {
    const string FILE = "Ads/networks";

    public static List<WeightedObject<AdNetwork>>[] parseLevels() {
        var parsedRows = TSVParser.parser.parseResource(FILE).Skip(1);
        // Names that are not AdNetwork members become AdNetwork.None instead of failing the parse.
        var networks = parsedRows.First().Select(name => parseAdNetwork(name)).ToArray();
        // Column 0 is skipped, so each list holds one entry per column from 1 onward.
        var indexes = Enumerable.Range(1, networks.Length - 1);
        // A weight that fails to parse is logged and counted as 0.
        return parsedRows.Skip(1).Select(row => indexes.Select(i => new WeightedObject<AdNetwork> {
            weight = TSVExtracting.asDouble(row, i, e => logAndReturn("Error parsing the ad network weight", 0d)), value = networks[i]
        })).Select(weights => weights.ToList()).ToArray();
    }

    static AdNetwork parseAdNetwork(string network) {
        try {
            return (AdNetwork)Enum.Parse(typeof(AdNetwork), network);
        } catch (Exception) {
            return AdNetwork.None;
        }
    }

    static T logAndReturn<T>(string message, T t) {
        Debuggable.debug(t, message);
        return t;
    }
}

public class WeightedObject<T> {
    public double weight;
    public T value;

    static System.Random random = new System.Random();

    public static A AllotObject<A>(IEnumerable<WeightedObject<A>> weights) {
        var total = weights.Select(w => w.weight).Aggregate(0d, L.plus);
        // The position falls in [0, total), and subtracting weights in order finds the entry it
        // lands in. For example, weights 1 and 3 with position 2.5 leave 1.5 and then -0.5, so the
        // second entry is picked.
        var position = random.NextDouble() * total;
        return weights.First(w => {
            position -= w.weight;
            return position < 0;
        }).value;
    }
}
