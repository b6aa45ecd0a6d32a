/*
 * Writes one IRC line: the text is sent as UTF-8, terminated with CR LF as the protocol requires,
 * and flushed at once; debug also logs it.
 */
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public static class NetworkStreamExtensionMethods{
    public static void WriteLine(this NetworkStream stream, string output, bool debug = false){
        if (debug){
            Debug.Log("<color=#c91b00><b>[IRC OUTPUT]</b></color> Sending command: " + output);
        }
        byte[] ircData = Encoding.UTF8.GetBytes(output);
        stream.Write(ircData, 0, ircData.Length);
        stream.WriteByte((byte) '\r');
        stream.WriteByte((byte) '\n');
        stream.Flush();
    }
}
