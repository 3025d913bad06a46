// Stand-in for the TIPTV_Rotinas data library that the app shares with the IPTV player: the
// channel and EPG models, the Recursos message wrapper and its serializer, with only the members
// that the app calls.
using System;
using System.IO;
using System.Xml.Serialization;

namespace TIPTV_Rotinas
{
    public class MinMidiaIptv
    {
        public string MidiaID { get; set; }
        public string Title { get; set; }
        public string Grupo { get; set; }
        public string Logo { get; set; }
        public bool Favorito { get; set; }
        public string CurrentEPG { get; set; }
        public float EpgTime { get; set; }
    }

    public class ProgrammeTitle
    {
        public string value { get; set; }
    }

    public class Programme
    {
        public string channel { get; set; }
        public DateTime tmStart { get; set; }
        public DateTime tmStop { get; set; }
        public ProgrammeTitle title { get; set; }
    }

    public enum RecursosType
    {
        File,
        Canal,
        EPG,
        Canais,
        UnitySerialize,
        Configuracao
    }

    public class Recursos
    {
        public RecursosType Type { get; set; }
        public byte[] Data { get; set; }
    }

    public static class RecursosRotinas
    {
        public static byte[] ToByteArray<T>(this T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public static T FromByteArray<T>(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
