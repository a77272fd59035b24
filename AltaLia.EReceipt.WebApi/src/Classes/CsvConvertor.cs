/*
 * Maps each delimited line of a stream to a new T, assigning fields by position to T's public
 * properties, converted to each property's type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AltaLia.EReceipt.WebApi.Classes
{
    public class CsvConvertor
    {
        public static IList<T> ReadCsvStream<T>(Stream stream, bool skipFirstLine = true, string csvDelimiter = ",")
        where T : new()
        {
            var listRowMapped = new List<T>();
            var streamReader = new StreamReader(stream);

            while (!streamReader.EndOfStream)
            {
                var data = streamReader.ReadLine();
                // Each character of csvDelimiter is its own separator, so ";," splits on either.
                var readLineMapped = data.Split(csvDelimiter.ToCharArray());

                // The header line is split but discarded once, then the flag stays false.
                if (skipFirstLine)
                {
                    skipFirstLine = false;
                    continue;
                }

                var rowObj = new T();
                var rowObjProperties = rowObj.GetType().GetProperties();

                for (var i = 0; i < readLineMapped.Length; i++)
                {
                    // Field i goes to the i-th property GetProperties returns, so "5,abc" gives
                    // the first property 5 when it is an int.
                    rowObjProperties[i].SetValue(rowObj, Convert.ChangeType(readLineMapped[i], rowObjProperties[i].PropertyType), null);
                }

                listRowMapped.Add(rowObj);
            }

            return listRowMapped;
        }
    }
}
