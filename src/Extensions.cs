/*
 * Adds a Shuffle extension that reorders any sequence by random integer keys, applied lazily when
 * the result is enumerated.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public static class Extensions
{
    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
    {
        var rnd = new System.Random();
        return source.OrderBy<T, int>((item) => rnd.Next());
    }
}
