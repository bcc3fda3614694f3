using System;
using System.IO;
using System.Collections;
using System.Data;

namespace ZalvaVia.SiteManager
{
    /// <summary>
    /// Custom serialization class.
    /// </summary>
    public sealed class EaseSerialize
    {
        /// <summary>
        /// GetFormatter only handles Binary. Passing Soap makes every call fail with "Incorrect
        /// serialization format."
        /// </summary>
        public enum SerializationFormat:int {Binary=0,Soap=1};

        /// <summary>
        /// Serializes an object to a file.
        /// </summary>
        /// <param name="obj">Object to serialize. Object has to be marked with attribute [Serializable()]</param>
        /// <param name="fileName">name of file to write to, file is created</param>
        /// <param name="sF">Format of serialization</param>
        /// <param name="overwrite">Overwrite the file if it already exists</param>
        /// <param name="lastError">Last error message from the system if not successfull.</param>
        /// <returns>true if the object was serialized</returns>
        public static bool SerializeObject(object obj, string fileName, SerializationFormat sF, bool overwrite, out string lastError)
        {
            lastError = string.Empty;
            bool r = false;
            FileStream s = null;
            System.Runtime.Serialization.IFormatter formatter = null;
            // CreateNew makes the call fail when the file already exists. Setting overwrite
            // switches to Create, which truncates the existing file.
            FileMode fileMode = FileMode.CreateNew;
            try
            {
                if (overwrite)
                {
                    fileMode = FileMode.Create;
                }

                // FileShare.None keeps other readers and writers out until the stream is closed in
                // finally.
                s = new FileStream(fileName, fileMode, FileAccess.Write, FileShare.None);
                formatter = GetFormatter(sF);
                // If Serialize throws partway, the file stays created and may be partly written,
                // while r stays false.
                formatter.Serialize(s, obj);
                r = true;


            }
            catch (Exception ex)
            {
                lastError = string.Format("Could not serialize to {0}. System reports: {1}", fileName, ex.Message);
            }
            finally
            {
                // Errors from Close are ignored so they cannot replace the result or lastError.
                if (s != null)
                {
                    try
                    {
                        s.Close();
                    }
                    catch { }
                    s = null;
                }
            }
            return r;
        }


        /// <summary>
        /// Serializes an object to a stream.
        /// </summary>
        /// <param name="obj">Object to serialize. Object has to be marked with attribute [Serializable()]</param>
        /// <param name="s">stream to write to</param>
        /// <param name="sF">Format of serialization</param>
        /// <param name="lastError">Last error message from the system if not successfull.</param>
        /// <returns>true if the object was serialized</returns>
        public static bool SerializeObject(object obj, Stream s, EaseSerialize.SerializationFormat sF, out string lastError)
        {
            lastError = string.Empty;
            bool r = false;
            System.Runtime.Serialization.IFormatter formatter = null;

            try
            {
                // The check runs before serializing, so a closed or read-only stream is reported
                // through lastError rather than as a formatter exception.
                if (!s.CanWrite)
                {
                    throw new Exception("Could not write to stream. Stream is closed or read-only.");
                }


                formatter = GetFormatter(sF);
                formatter.Serialize(s, obj);
                r = true;


            }
            catch (Exception ex)
            {
                lastError = string.Format("Could not serialize to {0}. System reports: {1}", s.ToString(), ex.Message);
            }
            finally
            {

                // The caller owns the stream. It is flushed but never closed, and its position is
                // left after the written data.
                if (s != null)
                {
                    try
                    {
                        s.Flush();

                    }
                    catch { };
                }
            }
            return r;
        }



        /// <summary>
        /// Deserializes an object from a file.
        /// </summary>
        /// <param name="fileName">file to deserialize from</param>
        /// <param name="sF">Serialization format</param>
        /// <param name="obj">Object that is returned</param>
        /// <param name="lastError">Any message that is passed back</param>
        /// <returns>true if the object was deserialized</returns>
        public static bool DeSerializeObject(string fileName, SerializationFormat sF, out object obj, out string lastError)
        {
            obj = null;
            lastError = string.Empty;
            bool r = false;
            System.Runtime.Serialization.IFormatter formatter = null;
            FileStream s = null;

            try
            {
                // FileShare.Read lets other readers open the file at the same time but blocks
                // writers while it is being read.
                s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                formatter = GetFormatter(sF);
                obj = formatter.Deserialize(s);
                r = true;


            }
            catch (Exception ex)
            {
                lastError = string.Format("Could not deserialize file {0}. System reports: {1}", fileName, ex.Message);
            }
            finally
            {

                if (s != null)
                {
                    try
                    {
                        s.Close();
                    }
                    catch { }
                    s = null;
                }
            }
            return r;
        }




        /// <summary>
        /// Deserializes an object from a file. Errors are thrown to the caller.
        /// </summary>
        /// <param name="fileName">file to deserialize from</param>
        /// <param name="sF">Serialization format</param>
        /// <param name="obj">Object that is returned</param>
        /// <returns>true if the object was deserialized</returns>
        public static bool DeSerializeObject(string fileName, SerializationFormat sF, out object obj)
        {
            obj = null;
            bool r = false;
            System.Runtime.Serialization.IFormatter formatter = null;

            // This overload has no catch, so open, format and deserialize errors propagate to the
            // caller. The using block still closes the file.
            using (FileStream s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {

                formatter = GetFormatter(sF);
                obj = formatter.Deserialize(s);
            }


            // The method returns true whenever it returns at all, because every failure throws.
            r = true;


            return r;
        }




        /// <summary>
        /// Deserializes an object from a stream.
        /// </summary>
        /// <param name="s">stream to deserialize from</param>
        /// <param name="sF">Serialization format</param>
        /// <param name="obj">Object that is returned</param>
        /// <param name="lastError">Any message that is passed back</param>
        /// <returns>true if the object was deserialized</returns>
        public static bool DeSerializeObject(Stream s, SerializationFormat sF, out object obj, out string lastError)
        {
            obj = null;
            lastError = string.Empty;
            bool r = false;
            System.Runtime.Serialization.IFormatter formatter = null;

            try
            {
                // Reading starts at the stream's current position, and the stream is not closed,
                // so the caller keeps ownership.
                if (!s.CanRead)
                {
                    throw new Exception("Could not read from stream. Stream is closed or read-only.");
                }
                formatter = GetFormatter(sF);
                obj = formatter.Deserialize(s);
                r = true;


            }
            catch (Exception ex)
            {
                lastError = string.Format("Could not deserialize from {0}. System reports: {1}", s.ToString(), ex.Message);
            }


            return r;
        }


        /// <summary>
        /// Deserializes a SortedList from a file.
        /// </summary>
        /// <param name="fileName">file to deserialize from</param>
        /// <param name="sF">Serialization format</param>
        /// <param name="obj">Object that is returned</param>
        /// <param name="lastError">Any message that is passed back</param>
        /// <returns>true if the object was deserialized</returns>
        public static bool DeSerializeObject(string fileName, SerializationFormat sF, out SortedList obj, out string lastError)
        {
            obj = null;
            lastError = string.Empty;
            bool r = false;
            System.Runtime.Serialization.IFormatter formatter = null;
            FileStream s = null;
            try
            {
                s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                formatter = GetFormatter(sF);
                // If the file holds another type, the cast throws InvalidCastException. That is
                // reported through lastError and leaves obj null.
                obj = (SortedList)formatter.Deserialize(s);
                r = true;


            }
            catch (Exception ex)
            {
                lastError = string.Format("Could not deserialize file {0}. System reports: {1}", fileName, ex.Message);
            }
            finally
            {

                if (s != null)
                {
                    try
                    {
                        s.Close();
                    }
                    catch { }
                    s = null;
                }
            }
            return r;
        }



        /// <summary>
        /// Deserializes a SortedList from a stream.
        /// </summary>
        /// <param name="s">stream to deserialize from</param>
        /// <param name="sF">Serialization format</param>
        /// <param name="obj">Object that is returned</param>
        /// <param name="lastError">Any message that is passed back</param>
        /// <returns>true if the object was deserialized</returns>
        public static bool DeSerializeObject(Stream s, SerializationFormat sF, out SortedList obj, out string lastError)
        {
            obj = null;
            lastError = string.Empty;
            bool r = false;
            System.Runtime.Serialization.IFormatter formatter = null;
            try
            {
                if (!s.CanRead)
                {
                    throw new Exception("Could not read from stream. Stream is closed or read-only.");
                }
                formatter = GetFormatter(sF);
                // Reading starts at the current position and the stream stays open. A different
                // stored type fails the cast and is reported through lastError.
                obj = (SortedList)formatter.Deserialize(s);
                r = true;


            }
            catch (Exception ex)
            {
                lastError = string.Format("Could not deserialize from {0}. System reports: {1}", s.ToString(), ex.Message);
            }


            return r;
        }

        /// <summary>
        /// Deserializes a Queue from a file.
        /// </summary>
        /// <param name="fileName">file to deserialize from</param>
        /// <param name="sF">Serialization format</param>
        /// <param name="obj">Object that is returned</param>
        /// <param name="lastError">Any message that is passed back</param>
        /// <returns>true if the object was deserialized</returns>
        public static bool DeSerializeObject(string fileName, SerializationFormat sF, out Queue obj, out string lastError)
        {
            obj = null;
            lastError = string.Empty;
            bool r = false;
            System.Runtime.Serialization.IFormatter formatter = null;
            FileStream s = null;
            try
            {
                s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                formatter = GetFormatter(sF);
                // If the file holds another type, the cast throws. That is reported through
                // lastError and leaves obj null.
                obj = (Queue)formatter.Deserialize(s);
                r = true;


            }
            catch (Exception ex)
            {
                lastError = string.Format("Could not deserialize file {0}. System reports: {1}", fileName, ex.Message);
            }
            finally
            {

                if (s != null)
                {
                    try
                    {
                        s.Close();
                    }
                    catch { }
                    s = null;
                }
            }
            return r;
        }



        /// <summary>
        /// Deserializes a Queue from a stream.
        /// </summary>
        /// <param name="s">stream to deserialize from</param>
        /// <param name="sF">Serialization format</param>
        /// <param name="obj">Object that is returned</param>
        /// <param name="lastError">Any message that is passed back</param>
        /// <returns>true if the object was deserialized</returns>
        public static bool DeSerializeObject(Stream s, SerializationFormat sF, out Queue obj, out string lastError)
        {
            obj = null;
            lastError = string.Empty;
            bool r = false;
            System.Runtime.Serialization.IFormatter formatter = null;
            try
            {
                if (!s.CanRead)
                {
                    throw new Exception("Could not read from stream. Stream is closed or read-only.");
                }

                formatter = GetFormatter(sF);
                // The stream stays open and is read from its current position. A different stored
                // type fails the cast and is reported through lastError.
                obj = (Queue)formatter.Deserialize(s);
                r = true;


            }
            catch (Exception ex)
            {
                lastError = string.Format("Could not deserialize from {0}. System reports: {1}", s.ToString(), ex.Message);
            }


            return r;
        }

        /// <summary>
        /// Gets the serialize formatter. At this time supports Binary or SOAP format. Soap currently not enabled.
        /// </summary>
        /// <param name="sf">format of serialization: Binary or Soap</param>
        /// <returns>the formatter for the requested format</returns>
        static System.Runtime.Serialization.IFormatter GetFormatter(SerializationFormat sf)
        {

            System.Runtime.Serialization.IFormatter formatter = null;

            switch (sf)
            {
                case SerializationFormat.Binary:

                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bF =
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // Simple assembly style records assemblies without their full version, so data
                    // can be read back when the assembly version differs.
                    bF.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    formatter = bF;
                    break;

                // Soap and any undefined enum value end here. The catch blocks of the callers that
                // report lastError turn this into a false result.
                default: throw new Exception("Incorrect serialization format.");
            }

            return formatter;
        }


        /// <summary>
        /// The bytes are read as DataSet XML, not as formatter output. Any failure, including null
        /// data, returns null instead of throwing.
        /// </summary>
        public static System.Data.DataSet Deserialize(byte[] data)
        {
            try
            {


                MemoryStream m = new MemoryStream(data);

                DataSet dataSet = new DataSet();
                dataSet.ReadXml(m);
                m.Flush();
                m.Close();
                return dataSet;
            }
            catch
            {
            }

            return null;
        }

    }
}
