/*
 * Translates call parameters between AsObject and SilverlightService.InternalAsObject in both
 * directions, with ConvertParamsC2S for the outgoing form and ConvertParamsS2C for the incoming
 * one. Each method builds a new array of the same length, converting single objects and arrays of
 * them element by element and copying any other value unchanged. The input array itself must not
 * be null, since its Length is read first.
 */
using System;

namespace Ozeki.MediaGateway
{
    static class ParamConverter
    {
        /// <summary>
        /// Converts AsObject type to SilverlightService.InternalAsObject type in the parameters.
        /// </summary>
        /// <param name="parameters">The parameters which should be converted.</param>
        /// <returns>The array of converted parameters</returns>
        public static object[] ConvertParamsC2S(object[] parameters)
        {
            object[] convertedParams = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // A null parameter matches none of the type tests, so it reaches the final branch
                // and stays null.
                if (parameters[i] is AsObject)
                {
                    convertedParams[i] = ((AsObject)parameters[i]).ConvertToInternalAsObject();
                }
                else if (parameters[i] is AsObject[])
                {
                    AsObject[] unconvertedArray = (AsObject[])parameters[i];
                    Ozeki.MediaGateway.SilverlightService.InternalAsObject[] convertedArray = new Ozeki.MediaGateway.SilverlightService.InternalAsObject[unconvertedArray.Length];

                    for (int j = 0; j < unconvertedArray.Length; j++)
                    {
                        // Null slots are skipped, so they stay null in the converted array.
                        if (unconvertedArray[j] != null)
                        {
                            convertedArray[j] = unconvertedArray[j].ConvertToInternalAsObject();
                        }
                    }

                    convertedParams[i] = convertedArray;
                }
                else if (parameters[i] is Enum)
                {
                    // Boxed enums are sent as their int value, which only unboxes when the enum's
                    // underlying type is int; any other underlying type throws
                    // InvalidCastException here.
                    convertedParams[i] = (int)parameters[i];
                }
                else
                {
                    // Anything else, such as strings or numbers, is passed through as the same
                    // reference.
                    convertedParams[i] = parameters[i];
                }
            }

            return convertedParams;
        }

        /// <summary>
        /// Converts SilverlightService.InternalAsObject type to AsObject type in the parameters.
        /// </summary>
        /// <param name="parameters">The parameters which should be converted.</param>
        /// <returns>The array of converted parameters</returns>
        public static object[] ConvertParamsS2C(object[] parameters)
        {
            object[] convertedParams = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // There is no enum branch in this direction, so an int sent by ConvertParamsC2S
                // comes back as a plain int.
                if (parameters[i] is Ozeki.MediaGateway.SilverlightService.InternalAsObject)
                {
                    convertedParams[i] = AsObject.CreateAsObject((Ozeki.MediaGateway.SilverlightService.InternalAsObject)parameters[i]);
                }
                else if (parameters[i] is Ozeki.MediaGateway.SilverlightService.InternalAsObject[])
                {
                    Ozeki.MediaGateway.SilverlightService.InternalAsObject[] unconvertedArray = (Ozeki.MediaGateway.SilverlightService.InternalAsObject[])parameters[i];
                    AsObject[] convertedArray = new AsObject[unconvertedArray.Length];

                    for (int j = 0; j < unconvertedArray.Length; j++)
                    {
                        // As in ConvertParamsC2S, null elements remain null rather than becoming
                        // empty AsObject instances.
                        if (unconvertedArray[j] != null)
                        {
                            convertedArray[j] = AsObject.CreateAsObject(unconvertedArray[j]);
                        }
                    }

                    convertedParams[i] = convertedArray;
                }
                else
                {
                    convertedParams[i] = parameters[i];
                }
            }

            return convertedParams;
        }
    }
}
