/*
 * Checks that the message-queue logger sends each event to a private queue on the local machine as
 * a message whose body is the event's XML and whose label summarises it. The test writes an Info
 * and an Exception event, then reads both back in order and removes the queue in a finally block,
 * whatever the assertions do. It also checks that a null queue name is refused.
 */
using System;
using System.Messaging;
using System.Xml;
using BrileTor.SystemFramework.Logging;
using BrileTor.SystemFramework.Logging.Loggers;
using Xunit;

namespace BrileTor.Tests.SystemFramework
{
    public class MessageQueueLoggerTests
    {
        [Fact]
        public void EventsArriveAsXmlBodiesLabelledBySummary()
        {
            // A GUID in the name gives each run its own queue.
            string name = "brileTor" + Guid.NewGuid().ToString("N");
            MessageQueueLogger logger = new MessageQueueLogger(name);
            logger.Open();
            logger.Log(Level.Info, "catalogue loaded");
            logger.Log(Level.Exception, "a thumbnail could not be generated from the file");
            logger.Close();

            // ".\\name" is the local private queue path; the XML formatter reads each body back as
            // a string.
            MessageQueue queue = new MessageQueue(".\\" + name);
            queue.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
            Context context = Context.CurrentContext;
            // The label starts with the system and application names in upper case, each in
            // brackets, followed by the level's first letter.
            string source = "[" + context.SystemName.ToUpper() + "][" + context.ApplicationName.ToUpper() + "]";
            try
            {
                Message first = queue.Receive(TimeSpan.FromSeconds(10));
                Message second = queue.Receive(TimeSpan.FromSeconds(10));

                Assert.Equal(source + "[I] catalogue loaded", first.Label);
                // Long messages are cut in the label: "a thumbnail could not be ge" is the first
                // 27 characters, followed by "...", while the 16-character message is kept whole.
                // The body still holds the full text.
                Assert.Equal(source + "[E] a thumbnail could not be ge...", second.Label);
                XmlDocument body = new XmlDocument();
                body.LoadXml((string) second.Body);
                Assert.Equal("Exception", body.DocumentElement.GetAttribute("level"));
                Assert.Equal("a thumbnail could not be generated from the file", body.DocumentElement["message"].InnerText);
                Assert.NotNull(body.DocumentElement["context"]);
                body.LoadXml((string) first.Body);
                Assert.Equal("Info", body.DocumentElement.GetAttribute("level"));
                Assert.Equal("catalogue loaded", body.DocumentElement["message"].InnerText);
            }
            finally
            {
                MessageQueue.Delete(".\\" + name);
            }

            Assert.Throws<ArgumentNullException>(() => new MessageQueueLogger(null));
        }
    }
}
