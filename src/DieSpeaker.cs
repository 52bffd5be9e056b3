/*
 * Speaks text by queuing prerecorded AudioClips whose asset names equal the words. Say lowercases
 * and splits the text, maps number words to digit tokens through WordSwap, queues each matching
 * clip and starts the first; Update then advances the queue whenever the AudioSource stops. STFU
 * empties the queue and silences the source. NumberToSpeech turns a number into tokens shaped like
 * those clip names, while NumberToWords writes capitalised English for display; both break the
 * whole part down by repeated subtraction of trillions, billions, millions, thousands and hundreds
 * and recurse on each group count.
 */
using System.Collections.Generic;
using UnityEngine;

public class DieSpeaker : MonoBehaviour {

    private static DieSpeaker _instance;
    /// <summary>
    /// Found with FindObjectOfType on first use and cached; Unity's null check makes the lookup run
    /// again if the cached speaker has been destroyed.
    /// </summary>
    public static DieSpeaker instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<DieSpeaker>().GetComponent<DieSpeaker>();
            }
            return _instance;
        }
    }
    public AudioSource speakerSource;
    public AudioClip[] clips;
    /// <summary>
    /// Queue of indices into clips; index 0 is the clip in play, and Update removes it when the
    /// source stops.
    /// </summary>
    List<int> clipsToPlay = new List<int>();
    private bool playing;

    public static bool speakResults = false;

    public static float speechVolume = 1f;
    public static float speechPitch = 1f;

    /// <summary>
    /// With interrupt false while speech is under way, matches are only appended and Update reaches
    /// them after the current clips; with interrupt true the queue is replaced and the first match
    /// starts at once.
    /// </summary>
    public void Say(string s, bool interrupt = true, string nullWordReplacement = "") {
        if (interrupt) {
            clipsToPlay = new List<int>();
            speakerSource.Stop();
        }
        // Text such as "Rolled_Two 6" becomes the tokens "rolled", "two" and "6"; consecutive
        // spaces leave empty tokens, which the replacement step skips.
        string[] words = s.ToLower().Replace('_', ' ').Split(' ');
        bool foundMatch = false;
        bool usedNullWord = false;
        for (int i = 0; i < words.Length; i++) {
            foundMatch = false;
            //Some word checking
            words[i] = WordSwap(words[i]);
            // Every clip whose name equals the token is queued, so two clips with one name both
            // play.
            for (int j = 0; j < clips.Length; j++) {
                if (words[i] == clips[j].name) {
                    clipsToPlay.Add(j);
                    foundMatch = true;
                }
            }
            // An unmatched, non-empty token is swapped for nullWordReplacement and the same index
            // is read again; usedNullWord allows one swap per token, so a replacement that matches
            // no clip is dropped instead of looping.
            if (!foundMatch && nullWordReplacement != "" && words[i] != "" && !usedNullWord) {
                words[i] = nullWordReplacement;
                i--;
                usedNullWord = true;
            } else {
                usedNullWord = false;
            }
        }

        // Starts playback only with something queued; after an interrupting call with no matches
        // the source is already stopped and Update then clears the playing flag.
        if ((!playing || interrupt) && clipsToPlay.Count >= 1) {
            speakerSource.Stop();
            speakerSource.clip = clips[clipsToPlay[0]];
            speakerSource.Play();
            playing = true;
        }
    }

    /// <summary>
    /// Tokens arrive lowercased from Say, and number words become the digit strings used as clip
    /// names; both "fourty" and "forty" give "40", and any other token, such as "hundred", passes
    /// through unchanged.
    /// </summary>
    private string WordSwap(string s) {
        if (s.ToLower() == "zero") { return "0"; }
        if (s.ToLower() == "one") { return "1"; }
        if (s.ToLower() == "two") { return "2"; }
        if (s.ToLower() == "three") { return "3"; }
        if (s.ToLower() == "four") { return "4"; }
        if (s.ToLower() == "five") { return "5"; }
        if (s.ToLower() == "six") { return "6"; }
        if (s.ToLower() == "seven") { return "7"; }
        if (s.ToLower() == "eight") { return "8"; }
        if (s.ToLower() == "nine") { return "9"; }
        if (s.ToLower() == "ten") { return "10"; }

        if (s.ToLower() == "eleven") { return "11"; }
        if (s.ToLower() == "twelve") { return "12"; }
        if (s.ToLower() == "thirteen") { return "13"; }
        if (s.ToLower() == "fourteen") { return "14"; }
        if (s.ToLower() == "fifteen") { return "15"; }
        if (s.ToLower() == "sixteen") { return "16"; }
        if (s.ToLower() == "seventeen") { return "17"; }
        if (s.ToLower() == "eighteen") { return "18"; }
        if (s.ToLower() == "nineteen") { return "19"; }
        if (s.ToLower() == "twenty") { return "20"; }

        if (s.ToLower() == "thirty") { return "30"; }
        if (s.ToLower() == "fourty") { return "40"; }
        if (s.ToLower() == "forty") { return "40"; }
        if (s.ToLower() == "fifty") { return "50"; }
        if (s.ToLower() == "sixty") { return "60"; }
        if (s.ToLower() == "seventy") { return "70"; }
        if (s.ToLower() == "eighty") { return "80"; }
        if (s.ToLower() == "ninety") { return "90"; }
        return s;
    }


    /// <summary>
    /// Drops the queue, stops the source and clears the playing flag, so Update starts nothing
    /// further.
    /// </summary>
    public void STFU() {
        clipsToPlay = new List<int>();
        speakerSource.Stop();
        playing = false;
    }

    /// <summary>
    /// Polled each frame: once the source stops, the finished clip at index 0 is removed and the
    /// next one starts; an empty queue ends playback.
    /// </summary>
    private void Update() {
        if (playing) {
            if (!speakerSource.isPlaying) {
                if (clipsToPlay.Count > 0) {
                    clipsToPlay.RemoveAt(0);
                }
                if (clipsToPlay.Count >= 1) {
                    speakerSource.Stop();
                    speakerSource.clip = clips[clipsToPlay[0]];
                    speakerSource.Play();
                } else {
                    speakerSource.Stop();
                    playing = false;
                }
            }
        }
    }

    /// <summary>
    /// Produces tokens that match the clip names, such as digit strings and joined words like
    /// "trillion". 1234 gives "1 thousand 2 hundred and 30 4 ". Numbers from 21 to 99 are split, so
    /// 45 gives "40 5 ".
    /// </summary>
    public static string NumberToSpeech(double number) {
        string words = "";

        // Zero returns the lone token "0", with no trailing space, unlike other results.
        if (number == 0) {
            return "0";
        }

        // The string keeps the sign and any fractional digits; it is read only at the end to speak
        // the digits after the point.
        string shortedNumString = number.ToString();
        int trillions = 0;
        int billions = 0;
        int millions = 0;
        int thousands = 0;
        int hundreds = 0;
        bool addAnd = false;
        int tens = 0;
        int ones = 0;

        if (number < 0) {
            words += "minus ";
            number *= -1;
        }

        // Each group is counted by repeated subtraction and spoken by recursion, e.g. 2,000,000
        // gives "2 million ". From 1001 trillions up a single token stands in for the whole
        // phrase, dropping a "minus " added earlier.
        while (number >= 1000000000000) {
            number -= 1000000000000;
            trillions++;
            if (trillions > 1000) {
                return "morethanaquadrillion";
            }
            addAnd = true;
        }
        if (trillions > 0) {
            words += NumberToSpeech(trillions) + "trillion ";
        }

        while (number >= 1000000000) {
            number -= 1000000000;
            billions++;
            addAnd = true;
        }
        if (billions > 0) {
            words += NumberToSpeech(billions) + "billion ";
        }


        while (number >= 1000000) {
            number -= 1000000;
            millions++;
            addAnd = true;
        }
        if (millions > 0) {
            words += NumberToSpeech(millions) + "million ";
        }


        while (number >= 1000) {
            number -= 1000;
            thousands++;
            addAnd = true;
        }
        if (thousands > 0) {
            words += NumberToSpeech(thousands) + "thousand ";
        }


        while (number >= 100) {
            number -= 100;
            hundreds++;
            addAnd = true;
        }
        if (hundreds > 0) {
            words += NumberToSpeech(hundreds) + "hundred ";
        }
        // addAnd is set by any group from hundreds up, and "and " follows only when a remainder of
        // at least 1 is left: 100 gives "1 hundred ", 105 gives "1 hundred and 5 ".
        if (addAnd && number >= 1) {
            words += "and ";
        }

        while (number >= 10) {
            number -= 10;
            tens++;
        }
        while (number >= 1) {
            number -= 1;
            ones++;
        }

        if (tens > 0 || ones > 0) {
            // 10 to 19 stay one token, e.g. 17 gives "17 ", while 20 gives just "20 ".
            if (tens < 2) {
                words += (tens * 10 + ones).ToString() + " ";
            } else {
                words += (tens * 10).ToString() + " ";
                if (ones > 0) {
                    words += ones.ToString() + " ";
                }
            }
        }
        // Fractional digits are read from the string one at a time, so 3.25 gives "3 point 2 5 ";
        // exponent forms such as "1.5E+15" contain a point but are skipped so the mantissa is not
        // spoken as a fraction.
        if (shortedNumString.Contains(".")) {
            if (!shortedNumString.ToLower().Contains("e+")) {
                words += "point ";
                for (int i = shortedNumString.IndexOf('.') + 1; i < shortedNumString.Length; i++) {
                    words += shortedNumString.Substring(i, 1) + " ";
                }
            }
        }
        return words;
    }

    /// <summary>
    /// Same breakdown as NumberToSpeech but in capitalised words for display: 1234 gives "One
    /// Thousand Two Hundred and Thirty Four", -7 gives "Negative Seven", and the same 1001-trillion
    /// cutoff returns a fixed phrase.
    /// </summary>
    public static string NumberToWords(double number) {
        string words = "";

        if (number == 0) {
            return "Zero";
        }

        string shortedNumString = number.ToString();
        int trillions = 0;
        int billions = 0;
        int millions = 0;
        int thousands = 0;
        int hundreds = 0;
        bool addAnd = false;
        int tens = 0;
        int ones = 0;

        if (number < 0) {
            words += "Negative ";
            number *= -1;
        }

        while (number >= 1000000000000) {
            number -= 1000000000000;
            trillions++;
            if (trillions > 1000) {
                return "More than a Quadrillion";
            }
            addAnd = true;
        }
        if (trillions > 0) {
            words += NumberToWords(trillions) + " Trillion ";
        }

        while (number >= 1000000000) {
            number -= 1000000000;
            billions++;
            addAnd = true;
        }
        if (billions > 0) {
            words += NumberToWords(billions) + " Billion ";
        }


        while (number >= 1000000) {
            number -= 1000000;
            millions++;
            addAnd = true;
        }
        if (millions > 0) {
            words += NumberToWords(millions) + " Million ";
        }


        while (number >= 1000) {
            number -= 1000;
            thousands++;
            addAnd = true;
        }
        if (thousands > 0) {
            words += NumberToWords(thousands) + " Thousand ";
        }


        while (number >= 100) {
            number -= 100;
            hundreds++;
            addAnd = true;
        }
        if (hundreds > 0) {
            words += NumberToWords(hundreds) + " Hundred ";
        }
        if (addAnd && number >= 1) {
            words += "and ";
        }

        while (number >= 10) {
            number -= 10;
            tens++;
        }
        while (number >= 1) {
            number -= 1;
            ones++;
        }

        if (tens > 0 || ones > 0) {

            // Tens of 1 picks a teen word from the ones digit; tens of 0 falls to the else branch,
            // where no tens word matches and only the ones word is added, e.g. 7 gives "Seven".
            if (tens == 1) {

                if (ones == 0) {
                    words += "Ten";
                }
                if (ones == 1) {
                    words += "Eleven";
                }
                if (ones == 2) {
                    words += "Twelve";
                }
                if (ones == 3) {
                    words += "Thirteen";
                }
                if (ones == 4) {
                    words += "Fourteen";
                }
                if (ones == 5) {
                    words += "Fifteen";
                }
                if (ones == 6) {
                    words += "Sixteen";
                }
                if (ones == 7) {
                    words += "Seventeen";
                }
                if (ones == 8) {
                    words += "Eighteen";
                }
                if (ones == 9) {
                    words += "Nineteen";
                }

            } else {

                if (tens == 2) {
                    words += "Twenty";
                }
                if (tens == 3) {
                    words += "Thirty";
                }
                if (tens == 4) {
                    words += "Forty";
                }
                if (tens == 5) {
                    words += "Fifty";
                }
                if (tens == 6) {
                    words += "Sixty";
                }
                if (tens == 7) {
                    words += "Seventy";
                }
                if (tens == 8) {
                    words += "Eighty";
                }
                if (tens == 9) {
                    words += "Ninety";
                }


                // The space goes only between a tens word and a ones word, so 42 gives "Forty Two"
                // and 40 gives "Forty".
                if (ones > 0 && tens > 0) {
                    words += " ";
                }


                if (ones == 1) {
                    words += "One";
                }
                if (ones == 2) {
                    words += "Two";
                }
                if (ones == 3) {
                    words += "Three";
                }
                if (ones == 4) {
                    words += "Four";
                }
                if (ones == 5) {
                    words += "Five";
                }
                if (ones == 6) {
                    words += "Six";
                }
                if (ones == 7) {
                    words += "Seven";
                }
                if (ones == 8) {
                    words += "Eight";
                }
                if (ones == 9) {
                    words += "Nine";
                }
            }
        }
        if (shortedNumString.Contains(".")) {
            if (!shortedNumString.ToLower().Contains("e+")) {
                // For a value like 0.5 or -0.5 the whole part is empty, so "Zero" is written
                // before " point ".
                if (words == "" || words == "Negative ") {
                    words += "Zero";
                }
                words += " point ";

                // Fractional digits become words joined by single spaces with none after the last,
                // so 2.05 gives "Two point Zero Five".
                for (int i = shortedNumString.IndexOf('.') + 1; i < shortedNumString.Length; i++) {
                    string currentNum = shortedNumString.Substring(i, 1);


                    if (currentNum == "0") {
                        words += "Zero";
                    }
                    if (currentNum == "1") {
                        words += "One";
                    }
                    if (currentNum == "2") {
                        words += "Two";
                    }
                    if (currentNum == "3") {
                        words += "Three";
                    }
                    if (currentNum == "4") {
                        words += "Four";
                    }
                    if (currentNum == "5") {
                        words += "Five";
                    }
                    if (currentNum == "6") {
                        words += "Six";
                    }
                    if (currentNum == "7") {
                        words += "Seven";
                    }
                    if (currentNum == "8") {
                        words += "Eight";
                    }
                    if (currentNum == "9") {
                        words += "Nine";
                    }

                    if (i < shortedNumString.Length - 1) {
                        words += " ";
                    }
                }
            }
        }
        return words;
    }
}
