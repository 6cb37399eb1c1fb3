// Stand-in for the LinqToTwitter library and Twitter's filter stream together: Twitter can't be
// reached here. A streaming query reads its where clause (Type, Track) and streams, on a background
// thread, the statuses of a local file (one Twitter v1.1 JSON status a line) whose text holds the
// track keyword. The file is named by the appSettings key TwitterStreamFile of the running program
// (.config or Web.config), relative to the folder of that config file. A file that can't be opened
// makes the query throw, as a failed connection does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace LinqToTwitter
{
    public enum StreamingType { Filter = 1 }

    public enum TwitterErrorStatus { Success, RequestProcessingException }

    public class InMemoryCredentials
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string OAuthToken { get; set; }
        public string AccessToken { get; set; }
    }

    public class SingleUserAuthorizer
    {
        public InMemoryCredentials Credentials { get; set; }
    }

    public class Streaming
    {
        public int Type { get; set; }
        public string Track { get; set; }
    }

    public class StreamContent
    {
        internal volatile bool Closed;

        public TwitterErrorStatus Status { get; internal set; }
        public string Content { get; internal set; }
        public Exception Error { get; internal set; }

        public void CloseStream() { Closed = true; }
    }

    public class TwitterContext
    {
        /// <summary>
        /// The authorizer is ignored and no credentials are checked; the real TwitterContext uses
        /// them to sign its requests.
        /// </summary>
        public TwitterContext(SingleUserAuthorizer authorizer) { }

        public IQueryable<Streaming> Streaming
        {
            get { return new StreamingQuery(null); }
        }
    }

    public static class StreamingExtensions
    {
        public static IQueryable<Streaming> StreamingCallback(this IQueryable<Streaming> query, Action<StreamContent> callback)
        {
            return query.Provider.CreateQuery<Streaming>(Expression.Call(((Func<IQueryable<Streaming>, Action<StreamContent>, IQueryable<Streaming>>)StreamingCallback).Method,
                                                                         query.Expression, Expression.Constant(callback)));
        }
    }

    internal class StreamingQuery : IQueryable<Streaming>, IQueryProvider
    {
        private readonly Expression m_Expression;
        private string m_Track = string.Empty;
        private Action<StreamContent> m_Callback = null;
        private StreamReader m_Reader = null;

        internal StreamingQuery(Expression expression)
        {
            m_Expression = expression ?? Expression.Constant(this);
        }

        public Type ElementType { get { return typeof(Streaming); } }
        public Expression Expression { get { return m_Expression; } }
        public IQueryProvider Provider { get { return this; } }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return (IQueryable<TElement>)new StreamingQuery(expression);
        }

        public IQueryable CreateQuery(Expression expression) { return new StreamingQuery(expression); }

        public object Execute(Expression expression) { return Execute<Streaming>(expression); }

        /// <summary>Connects, which throws where the file can't be opened, then streams on a background thread and returns at once.</summary>
        public TResult Execute<TResult>(Expression expression)
        {
            Read(expression);
            string file = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), ConfigurationManager.AppSettings["TwitterStreamFile"]);
            m_Reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            Thread thread = new Thread(Stream);
            thread.IsBackground = true;
            thread.Start();
            return default(TResult);
        }

        public IEnumerator<Streaming> GetEnumerator()
        {
            Execute<Streaming>(m_Expression);
            return Enumerable.Empty<Streaming>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private void Read(Expression expression)
        {
            if (expression is MethodCallExpression)
            {
                MethodCallExpression call = (MethodCallExpression)expression;
                if (call.Method.Name == "StreamingCallback")
                    m_Callback = (Action<StreamContent>)((ConstantExpression)call.Arguments[1]).Value;
                else if (call.Method.Name == "Where")
                    Read(((LambdaExpression)((UnaryExpression)call.Arguments[1]).Operand).Body);
                Read(call.Arguments[0]);
            }
            else if (expression.NodeType == ExpressionType.AndAlso)
            {
                Read(((BinaryExpression)expression).Left);
                Read(((BinaryExpression)expression).Right);
            }
            else if (expression.NodeType == ExpressionType.Equal)
            {
                BinaryExpression condition = (BinaryExpression)expression;
                object value = Expression.Lambda(condition.Right).Compile().DynamicInvoke();
                string member = ((MemberExpression)condition.Left).Member.Name;
                if (member == "Track") m_Track = (string)value;
                else if (member == "Type" && (int)value != (int)StreamingType.Filter) throw new NotSupportedException("Only the filter stream is offered.");
            }
        }

        private void Stream()
        {
            StreamContent content = new StreamContent();
            try
            {
                using (StreamReader reader = m_Reader)
                {
                    while (!content.Closed)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                        {
                            Thread.Sleep(500); // wait for new statuses, as a live stream does
                        }
                        else if (line.Trim().Length > 0 && ((string)JObject.Parse(line)["text"]).IndexOf(m_Track, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            content.Status = TwitterErrorStatus.Success;
                            content.Content = line;
                            m_Callback(content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                content.Status = TwitterErrorStatus.RequestProcessingException;
                content.Error = ex;
                m_Callback(content);
            }
        }
    }
}
