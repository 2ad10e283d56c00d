/*
 * Chat messages are read from JSON, and each message derives its layout from ItIsMy. Own messages
 * align to the end with a transparent avatar border and no avatar. Others align to the start with
 * a dark blue border. Other senders' avatars are looked up in the shared member list
 * LANTADEX.Instance.xChatMembers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LANTADEX.Classes
{
    public class MyChatMessages
    {
        public class Item
        {
            public int ChatId { get; set; }
            public int ToId { get; set; }
            public int FromId { get; set; }
            public int SenderId { get; set; }
            public string MessageT { get; set; }
            public bool ItIsMy { get; set; }
            public TextAlignment MessageAlignment
            {
                get
                {
                    if (ItIsMy) {  return TextAlignment.End; }
                    else { return TextAlignment.Start; }
                } 
            }
            public Color AvatorBorderColor
            {
                get
                {
                    if (ItIsMy) { return Color.Transparent; }
                    else { return Color.DarkBlue; }
                }

            }

            public ImageSource AvatorImg
            {
                get
                {
                    try
                    {
                        if (!ItIsMy)
                        {
                            foreach (MyChatMembers.Item x in LANTADEX.Instance.xChatMembers)
                            {
                                // A member matches when its Members text equals SenderId as text,
                                // e.g. SenderId 42 matches Members "42"; the first match wins.
                                if (x.Members.Equals(SenderId.ToString()))
                                {
                                    return x.AvatorImg;
                                }
                            }
                        }
                    }
                    catch { }
                    // A failure during the search, such as a missing member list, yields no
                    // avatar, as does a sender with no matching member.
                    return null;
                }
            }

        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
