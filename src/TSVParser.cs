/*
 * Splits tab-separated text into rows of trimmed fields, tabs ending fields and newlines ending
 * rows; a field opening with a double quote runs to the next quote, so it may hold tabs or
 * newlines. parseResource feeds it text fetched from the config cache under the Config/ prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class TSVParser {
  StringCache configCache = new StringCache();


  public static TSVParser parser = new TSVParser();


  public IEnumerable<string[]> parse(string input) {
    List<string[]> result = new List<string[]>();

    int inputLength = input.Length;
    List<string> line = new List<string>();

    int i = 0;
    while (i < inputLength) {
      bool isQuoted = input[i] == '"';
      if (isQuoted) {
        i++;
      }
      int wordEnd = isQuoted ? this.wordEnd(input, i, '"') : this.wordEnd(input, i, '\t', '\n');
      line.Add(input.Substring(i, wordEnd - i));
      // Steps past the closing quote so the row-end check sees the separator after it; for a, tab,
      // "b c", newline the row is a and b c.
      if (isQuoted) {
        wordEnd++;
        // A carriage return before the newline still ends the row.
        if (wordEnd < inputLength && input[wordEnd] == '\r') {
          wordEnd++;
        }
      }
      if (isRowEnd(input, wordEnd)) {
        // Trimming also strips a carriage return, so CRLF text yields the same fields.
        result.Add(line.Select(v => v.Trim()).ToArray());
        line = new List<string>();
      }
      i = wordEnd + 1;
    }
    // Keeps the last row when the text does not end with a newline; empty input gives no rows.
    if (line.Count() > 0) {
      result.Add(line.Select(v => v.Trim()).ToArray());
    }

    return result;
  }

  int wordEnd(string input, int start, char stop) {
    int inputLength = input.Length;
    for (int i = start; i < inputLength; i++) {
      if (input[i] == stop) {
        return i;
      }
    }
    return inputLength;
  }

  int wordEnd(string input, int start, char stop1, char stop2) {
    int inputLength = input.Length;
    for (int i = start; i < inputLength; i++) {
      var c = input[i];
      if (c == stop1 || c == stop2) {
        return i;
      }
    }
    return inputLength;
  }

  bool isRowEnd(string input, int index) {
    return index >= input.Length || input[index] == '\n';
  }
    


  //  resources

  string loadResource(string name) {
    return configCache.Get("Config/" + name);
  }

  public IEnumerable<string[]> parseResource(string name) {
    return parse(this.loadResource(name));
  }


  public static void test() {
    var result = parser.parseResource("ingredients").Skip(1);
    foreach (var row in result) {
      Debug.Log("tsv row: " + row);
    }
  }


}
