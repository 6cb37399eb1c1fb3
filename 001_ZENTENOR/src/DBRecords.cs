/*
 * Defines the record types for a customer, a received tweet and a sentiment sample, plus the enums
 * they use for status, stage, classifier and sentiment. Each record keeps the DBAccess it was
 * built with, and its Save and Delete hand the record itself to that object's Insert, Update or
 * Delete. DBStatusTweet can also be built straight from a tweet's JSON status message, which it
 * parses with Newtonsoft.Json into its flat fields, reading the nested user object as a second
 * step. DBCustomer decides between insert and update by whether its ID is still 0, while
 * DBStatusTweet decides by a flag of its own.
 */
using System;
using System.Linq;

namespace ZENTENOR
{
    /// <summary>
    /// Every member of these enums is given its number explicitly, so an int cast to one of them
    /// maps only onto the listed numbers, and a new member placed in the middle does not shift the
    /// others.
    /// </summary>
    public enum Classifier { NaiveBayes = 1, SVM = 2, SimpleClassifier = 3}
    public enum Stage { Streaming = 1, Tokenization = 2, Classification = 3, Evaluation=4 }
    public enum Status { New = 1, Processing = 2, Completed = 3 }
    /// <summary>
    /// Negative is 0 and Positive is 1, the same two ends as the 0-to-1 scores the classifiers
    /// return; TrainingSet asks for its samples by these two values.
    /// </summary>
    public enum SentimentType { Negative = 0, Positive = 1, All = 2 }

    /// <summary>
    /// A customer record whose ID stays 0 until Save inserts it; afterwards Save updates the stored
    /// record instead.
    /// </summary>
    public class DBCustomer
    {
        private long m_ID = 0;
        private string m_CompanyName = string.Empty;
        private string m_Email = string.Empty;
        private string m_Keyword = string.Empty;
        private Status m_Status = Status.New;
        private Stage m_Stage = Stage.Streaming;
        private Classifier m_Classifier = Classifier.NaiveBayes;
        /// <summary>
        /// 1000 is the default here and again in the one-argument constructor, so both places must
        /// be changed together.
        /// </summary>
        private int m_Limit = 1000;

        /// <summary>
        /// Save and Delete call through this reference without a null check, so a record built with
        /// a null DBAccess throws NullReferenceException from either of them.
        /// </summary>
        private DBAccess m_DBAccess = null;

        /// <summary>
        /// Takes every value as given, with no checks; an id other than 0 makes the first Save call
        /// Update rather than Insert.
        /// </summary>
        public DBCustomer(long id, string company, string email, string keyword, Status status, Stage stage, Classifier classifier, int limit, DBAccess dbaccess)
        {
            m_ID = id;
            m_Email = email;
            m_CompanyName = company;
            m_Keyword = keyword;
            m_Status = status;
            m_Stage = stage;
            m_Classifier = classifier;
            m_Limit = limit;
            m_DBAccess = dbaccess;
        }

        /// <summary>
        /// Gives the same defaults as the field initialisers; because the ID is 0, the first Save
        /// inserts the record.
        /// </summary>
        public DBCustomer(DBAccess dbaccess)
        {
            m_ID = 0;
            m_Email = string.Empty;
            m_CompanyName = string.Empty;
            m_Keyword = string.Empty;
            m_Status = Status.New;
            m_Stage = Stage.Streaming;
            m_Limit = 1000;
            m_Classifier = Classifier.NaiveBayes;
            m_DBAccess = dbaccess;
        }

        /// <summary>
        /// Read-only: the ID changes only through the first constructor or through Save taking it
        /// from the inserted record.
        /// </summary>
        public long ID
        {
            get
            {
                return m_ID;
            }
        }

        public string CompanyName
        {
            get
            {
                return m_CompanyName;
            }
            set
            {
                m_CompanyName = value;
            }
        }

        public string Email
        {
            get
            {
                return m_Email;
            }
            set
            {
                m_Email = value;
            }
        }

        public string Keyword
        {
            get
            {
                return m_Keyword;
            }
            set
            {
                m_Keyword = value;
            }
        }

        public Status Status
        {
            get
            {
                return m_Status;
            }
            set
            {
                m_Status = value;
            }
        }


        public Stage Stage
        {
            get
            {
                return m_Stage;
            }
            set
            {
                m_Stage = value;
            }
        }

        public Classifier Classifier
        {
            get
            {
                return m_Classifier;
            }
            set
            {
                m_Classifier = value;
            }
        }


        public int Limit
        {
            get
            {
                return m_Limit;
            }
            set
            {
                m_Limit = value;
            }
        }


        /// <summary>
        /// An ID of 0 marks a record that is not stored yet, so it is inserted and given the ID of
        /// the object that Insert returns, and every later Save updates it. For example, new
        /// DBCustomer(dba).Save() calls Insert; if the returned record has ID 42, the next Save
        /// calls Update.
        /// </summary>
        public void Save()
        {
            if (m_ID == 0)
                m_ID = m_DBAccess.Insert(this).ID;
            else
                m_DBAccess.Update(this);
        }

        /// <summary>
        /// The ID is left unchanged, so a Save after Delete calls Update rather than Insert.
        /// </summary>
        public void Delete()
        {
            m_DBAccess.Delete(this);
        }

    }
    /// <summary>
    /// One tweet with its author's details, its raw JSON, its processed text and its classification
    /// score. Unlike DBCustomer, it chooses between insert and update by m_LoadedFromDB, not by its
    /// ID.
    /// </summary>
    public class DBStatusTweet
    {
        private long m_ID = 0;
        /// <summary>
        /// The _Str fields keep the string form of each id next to the number parsed from it.
        /// </summary>
        private string m_ID_Str = string.Empty;
        private DateTime m_CreatedAt = DateTime.MinValue;
        private string m_Text = string.Empty;
        /// <summary>
        /// Left empty by the JSON and empty constructors; only the full constructor or the setter
        /// fills it.
        /// </summary>
        private string m_TextProcessed = string.Empty;
        private string m_JSON = string.Empty;

        private string m_Source = string.Empty;
        private bool m_Truncated = false;
        private long m_InReplyToStatusID = 0;
        private string m_InReplyToStatusID_Str = string.Empty;
        private long m_InReplyToUserID = 0;
        private string m_InReplyToUserID_Str = string.Empty;
        private string m_InReplyScreenName = string.Empty;
        private long m_UserID = 0;
        private string m_UserID_Str = string.Empty;
        private string m_UserName = string.Empty;
        private string m_UserScreenName = string.Empty;
        private string m_UserLocation = string.Empty;
        private long m_RetweetCount = 0;
        private long m_UserFollowersCount = 0;
        private long m_UserFriendsCount = 0;
        private string m_UserLanguage = string.Empty;
        private string m_FilterLevel = string.Empty;
        private string m_Language = string.Empty;
        /// <summary>
        /// Starts at 0.0 in every constructor except the full one, which takes the caller's value.
        /// </summary>
        private double m_Classification = 0.0;
        private DBCustomer m_Customer = null;
        /// <summary>
        /// True means the record is already stored, so Save updates it. The full constructor takes
        /// this from its caller; the JSON and empty constructors set it to false.
        /// </summary>
        private bool m_LoadedFromDB = false;

        private DBAccess m_DBAccess = null;

        /// <summary>
        /// Meant for records whose every value is known; the loaded argument decides whether the
        /// first Save inserts or updates. The followers and friends counts come before the retweet
        /// count in this parameter list, an order unlike the fields', so positional callers must
        /// follow it.
        /// </summary>
        public DBStatusTweet(long id,
                                    string idstr,
                                    DateTime createdat,
                                    string text,
                                    string textprocessed,
                                    string json,
                                    string source,
                                    bool truncated,
                                    long inreplytostatusid,
                                    string inreplytostatusidstr,
                                    long inreplytouserid,
                                    string inreplytouseridstr,
                                    string inreplyscreenname,
                                    long userid,
                                    string useridstr,
                                    string username,
                                    string userscreenname,
                                    string userlocation,
                                    long followerscount,
                                    long friendscount,
                                    string userlanguage,
                                    long retweetcount,
                                    string filterlevel,
                                    string language,
                                    double classification,
                                    DBCustomer customer,
                                    DBAccess dbaccess,
                                    bool loaded)
        {
            m_ID = id;
            m_ID_Str = idstr;
            m_CreatedAt = createdat;
            m_Text = text;
            m_TextProcessed = textprocessed;
            m_JSON = json;
            m_Source = source;
            m_Truncated = truncated;
            m_InReplyToStatusID = inreplytostatusid;
            m_InReplyToStatusID_Str = inreplytostatusidstr;
            m_InReplyToUserID = inreplytouserid;
            m_InReplyToUserID_Str = inreplytouseridstr;
            m_InReplyScreenName = inreplyscreenname;
            m_UserID = userid;
            m_UserID_Str = useridstr;
            m_UserName = username;
            m_UserScreenName = userscreenname;
            m_UserLocation = userlocation;
            m_UserFollowersCount = followerscount;
            m_UserFriendsCount = friendscount;
            m_UserLanguage = userlanguage;
            m_RetweetCount = retweetcount;
            m_FilterLevel = filterlevel;
            m_Language = language;
            m_Classification = classification;
            m_Customer = customer;
            m_LoadedFromDB = loaded;
            m_DBAccess = dbaccess;
        }


        // NOTE: This alternative constructor can be used to create the status tweet from a
        // Twitter Status Message
        public DBStatusTweet(string msg_status, DBCustomer customer, DBAccess dbaccess)
        {
            // The whole message is kept unchanged, as well as the fields parsed from it below.
            m_JSON = msg_status;
            m_TextProcessed = string.Empty;

            // Parse Top Level
            Newtonsoft.Json.Linq.JObject joTop = Newtonsoft.Json.Linq.JObject.Parse(msg_status);

            // A key missing from the JSON makes the indexer return null, so ToString throws
            // NullReferenceException. A JSON null value gives an empty string, which
            // ParseTwitterLong turns into 0. Any exception leaves the constructor, so no record is
            // made.
            m_ID = ParseTwitterLong(joTop["id"].ToString());
            m_ID_Str = joTop["id_str"].ToString();
            // ParseTwitterDate throws FormatException if the text does not follow the layout it
            // expects.
            m_CreatedAt = this.ParseTwitterDate(joTop["created_at"].ToString());
            m_Text = joTop["text"].ToString();
            m_Source = joTop["source"].ToString();
            // A JSON boolean prints as True or False, which Boolean.Parse accepts; a JSON null
            // gives an empty string, and Boolean.Parse throws on that.
            m_Truncated = Boolean.Parse(joTop["truncated"].ToString());
            m_InReplyToStatusID = ParseTwitterLong(joTop["in_reply_to_status_id"].ToString());
            // For the string fields, a JSON null becomes an empty string rather than a null
            // reference.
            m_InReplyToStatusID_Str = joTop["in_reply_to_status_id_str"].ToString();
            m_InReplyToUserID = ParseTwitterLong(joTop["in_reply_to_user_id"].ToString());
            m_InReplyToUserID_Str = joTop["in_reply_to_user_id_str"].ToString();
            m_InReplyScreenName = joTop["in_reply_to_screen_name"].ToString();
           
        
            m_RetweetCount = ParseTwitterLong(joTop["retweet_count"].ToString());
            m_FilterLevel = joTop["filter_level"].ToString();
            m_Language = joTop["lang"].ToString();

            // Parse Second level (user)
            string stUser = joTop["user"].ToString();
            // The user object's ToString gives its JSON text, which is parsed again into a
            // separate object; a missing key there fails in the same way as at the top level.
            Newtonsoft.Json.Linq.JObject joUser = Newtonsoft.Json.Linq.JObject.Parse(stUser);

            m_UserID = ParseTwitterLong(joUser["id"].ToString());
            m_UserID_Str = joUser["id_str"].ToString();
            m_UserName = joUser["name"].ToString();
            m_UserScreenName = joUser["screen_name"].ToString();
            m_UserLocation = joUser["location"].ToString();
            m_UserFollowersCount = ParseTwitterLong(joUser["followers_count"].ToString());
            m_UserFriendsCount = ParseTwitterLong(joUser["friends_count"].ToString());
            m_UserLanguage = joUser["lang"].ToString();

            // Not classified yet.
            m_Classification = 0.0;

            m_Customer = customer;
            // False, so the first Save inserts the tweet.
            m_LoadedFromDB = false;
            m_DBAccess = dbaccess;
        }

        /// <summary>
        /// Unlike the other two constructors, this one makes its own empty DBCustomer on the same
        /// DBAccess, so Customer is never null here.
        /// </summary>
        public DBStatusTweet(DBAccess dbaccess)
        {

            m_ID = 0;
            m_ID_Str = string.Empty;
            m_CreatedAt = DateTime.MinValue;
            m_Text = string.Empty;
            m_TextProcessed = string.Empty;
            m_JSON = string.Empty;

            m_Source = string.Empty;
            m_Truncated = false;
            m_InReplyToStatusID = 0;
            m_InReplyToStatusID_Str = string.Empty;
            m_InReplyToUserID = 0;
            m_InReplyToUserID_Str = string.Empty;
            m_InReplyScreenName = string.Empty;
            m_UserID = 0;
            m_UserID_Str = string.Empty;
            m_UserName = string.Empty;
            m_UserScreenName = string.Empty;
            m_UserLocation = string.Empty;
            m_UserFollowersCount = 0;
            m_UserFriendsCount = 0;
            m_UserLanguage = string.Empty;
            m_RetweetCount = 0;
            m_FilterLevel = string.Empty;
            m_Language = string.Empty;
            m_Classification = 0.0;
            m_Customer = new DBCustomer(dbaccess);
            m_LoadedFromDB = false;
            m_DBAccess = dbaccess;
        }

        public long ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }
        public string ID_Str
        {
            get
            {
                return m_ID_Str;
            }
            set
            {
                m_ID_Str = value;
            }
        }
        public DateTime CreatedAt
        {
            get
            {
                return m_CreatedAt;
            }
            set
            {
                m_CreatedAt = value;
            }
        }

        public string Text
        {
            get
            {
                return m_Text;
            }
            set
            {
                m_Text = value;
            }
        }
        public string TextProcessed
        {
            get
            {
                return m_TextProcessed;
            }
            set
            {
                m_TextProcessed = value;
            }

        }
        public string JSON
        {
            get
            {
                return m_JSON;
            }
            set
            {
                m_JSON = value;
            }
        }
        public string Source
        {
            get
            {
                return m_Source;
            }
            set
            {
                m_Source = value;
            }
        }
        public bool Truncated
        {
            set
            {
                m_Truncated = value;
            }
            get
            {
                return m_Truncated;
            }
        }
        public long InReplyToStatusID
        {
            set
            {
                m_InReplyToStatusID = value;
            }
            get
            {
                return m_InReplyToStatusID;
            }
        }
        public string InReplyToStatusID_Str
        {
            set
            {
                m_InReplyToStatusID_Str = value;
            }
            get
            {
                return m_InReplyToStatusID_Str;
            }
        }
        public long InReplyToUserID
        {
            set
            {
                m_InReplyToUserID = value;
            }
            get
            {
                return m_InReplyToUserID;
            }
        }
        public string InReplyToUserID_Str
        {
            set
            {
                m_InReplyToUserID_Str = value;
            }
            get
            {
                return m_InReplyToUserID_Str;
            }
        }
        public string InReplyScreenName
        {
            set
            {
                m_InReplyScreenName = value;
            }
            get
            {
                return m_InReplyScreenName;
            }
        }
        public long UserID
        {
            set
            {
                m_UserID = value;
            }
            get
            {
                return m_UserID;
            }
        }
        public string UserID_Str
        {
            set
            {
                m_UserID_Str = value;
            }
            get
            {
                return m_UserID_Str;
            }
        }
        public string UserName
        {
            set
            {
                m_UserName = value;
            }
            get
            {
                return m_UserName;
            }
        }
        public string UserScreenName
        {
            set
            {
                m_UserScreenName = value;
            }
            get
            {
                return m_UserScreenName;
            }
        }
        public string UserLocation
        {
            set
            {
                m_UserLocation = value;
            }
            get
            {
                return m_UserLocation;
            }
        }
        public long UserFollowersCount
        {
            set
            {
                m_UserFollowersCount = value;
            }
            get
            {
                return m_UserFollowersCount;
            }
        }
        public long UserFriendsCount
        {
            set
            {
                m_UserFriendsCount = value;
            }
            get
            {
                return m_UserFriendsCount;
            }
        }
        public string UserLanguage
        {
            set
            {
                m_UserLanguage = value;
            }
            get
            {
                return m_UserLanguage;
            }
        }
        public long RetweetCount
        {
            set
            {
                m_RetweetCount = value;
            }
            get
            {
                return m_RetweetCount;
            }
        }
        public string FilterLevel
        {
            set
            {
                m_FilterLevel = value;
            }
            get
            {
                return m_FilterLevel;
            }
        }
        public string Language
        {
            set
            {
                m_Language = value;
            }
            get
            {
                return m_Language;
            }
        }
        public double Classification
        {
            set
            {
                m_Classification = value;
            }
            get
            {
                return m_Classification;
            }
        }
        public DBCustomer Customer
        {
            set
            {
                m_Customer = value;
            }
            get
            {
                return m_Customer;
            }
        }

        /// <summary>
        /// On a record that is not stored yet, the first Save inserts it and then sets the flag, so
        /// every later Save updates it. The ID is not touched and Insert's return value is not
        /// used. If Insert throws, the flag stays false and the next Save tries Insert again.
        /// </summary>
        public void Save()
        {
            if (m_LoadedFromDB)
                m_DBAccess.Update(this);
            else
            {
                m_DBAccess.Insert(this);
                m_LoadedFromDB = true;
            }
        }

        /// <summary>
        /// m_LoadedFromDB stays as it is, so a Save after Delete on a stored record calls Update.
        /// </summary>
        public void Delete()
        {
            m_DBAccess.Delete(this);
        }

        private DateTime ParseTwitterDate(String twitterDate)
        {
            DateTime result = DateTime.MinValue;

           
            // ddd and MMM match the abbreviated day and month names. The '+' is matched literally,
            // and ffff takes the four digits after it as ten-thousandths of a second, so +0000
            // adds nothing. The result's Kind is Unspecified.
            string format = "ddd MMM dd HH:mm:ss +ffff yyyy";
            // The en-US culture lets the English day and month names parse whatever the machine's
            // culture is. ParseExact throws FormatException on any other layout, and nothing here
            // catches it.
            result = DateTime.ParseExact(twitterDate, format, new System.Globalization.CultureInfo("en-US"));

            return result;
        }

        /// <summary>
        /// Null or empty text gives 0, and so does any text that long.Parse rejects (letters, or a
        /// number out of range), through the catch. For example, "12345" gives 12345, while "" and
        /// "abc" both give 0, so a 0 result cannot be told apart from a real 0 in the JSON.
        /// </summary>
        private long ParseTwitterLong(String twitterLong)
        {
            long result = 0;
            try
            {
                if (twitterLong != null && twitterLong != string.Empty)
                    result = long.Parse(twitterLong);
                else
                    result = 0;

            }
            catch (Exception)
            {
                result = 0;
            }

            return result;
        }
    }

    /// <summary>
    /// A text with its sentiment score. It keeps a DBAccess but has no Save or Delete, and its ID
    /// can be set only through the constructor.
    /// </summary>
    public class DBSentimentSample
    {
        private long m_ID = 0;
        private double m_Sentiment = 0.0;
        private string m_Text = string.Empty;
        private DBAccess m_DBAccess = null;

        public DBSentimentSample(long id, double sentiment, string text, DBAccess dbaccess)
        {
            m_ID = id;
            m_Sentiment = sentiment;
            m_Text = text;
            m_DBAccess = dbaccess;
        }

        /// <summary>
        /// ID 0, a score of 0.0 and empty text.
        /// </summary>
        public DBSentimentSample(DBAccess dbaccess)
        {
            m_ID = 0;
            m_Sentiment = 0.0;
            m_Text = string.Empty;
            m_DBAccess = dbaccess;
        }

        public long ID
        {
            get
            {
                return m_ID;
            }
        }

        public string Text
        {
            get
            {
                return m_Text;
            }
            set
            {
                m_Text = value;
            }
        }

        public double Sentiment
        {
            get
            {
                return m_Sentiment;
            }
            set
            {
                m_Sentiment = value;
            }
        }




    }
}
