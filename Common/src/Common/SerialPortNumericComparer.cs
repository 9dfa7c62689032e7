/*
 * Sorts strings in natural order, comparing runs of digits by numeric value and letters without
 * regard to case, so a port named COM2 comes before COM10. NumericComparer adapts the string
 * comparison to the non-generic IComparer used by collection sorts. The main loop walks both
 * strings at once and passes each digit run to CompareNum, which uses ScanNumEnd to find where the
 * run ends and where its leading zeros stop.
 */
using System.Collections;

namespace Common
{
	public class NumericComparer : IComparer 
	{
	     public int Compare(object x, object y) 
	     {
	          if (x is string && y is string) 
	          {
	               return  StringLogicalComparer.Compare((string)x, (string) y);
	          }	
	          // Any pair in which either value is not a string compares as less, even when both
	          // are equal non-strings.
	          return -1;
	     }
	}

	public class StringLogicalComparer 
	{

	     public static int Compare(string s1, string s2) 
	     {
	          // handle nulls
	          if(s1 == null && s2 == null) return 0; 
	          // Null sorts before everything, and the empty string sorts before any non-empty
	          // string.
	          if(s1 == null) return -1; 
	          if(s2 == null) return 1; 
			
              //handle empty strings
	          if(s1.Equals(string.Empty) && s2.Equals(string.Empty)) return 0;
	          if(s1.Equals(string.Empty)) return -1;
	          if(s2.Equals(string.Empty)) return 1;

	          //special case
	          bool s1LetterOrDigit = char.IsLetterOrDigit(s1, 0);
	          bool s2LetterOrDigit = char.IsLetterOrDigit(s2, 0);
	          // A string starting with a letter or digit sorts after one starting with a symbol or
	          // space.
	          if(s1LetterOrDigit && !s2LetterOrDigit) return 1;
	          if(!s1LetterOrDigit && s2LetterOrDigit) return -1;

	          int ptr1 = 0;  // pointer into s1
	          int ptr2 = 0;  // pointer into s2
	          int rc = 0;    // the result of each individual comparison

	          do 
	          {
	               bool s1Digit = char.IsDigit(s1, ptr1);
	               bool s2Digit = char.IsDigit(s2, ptr2);
			
	               // if both characters are not a digit
	               if(!s1Digit && !s2Digit)
	               {
	                    bool s1Letter = char.IsLetter(s1, ptr1);
	                    bool s2Letter = char.IsLetter(s2, ptr2);
	                    if((s1Letter && s2Letter) || (!s1Letter && !s2Letter))
	                    {
	                         if(s1Letter && s2Letter) 
	                         {
	                              // Letters compare case-insensitively, so "com1" and "COM1"
	                              // compare as equal.
	                              rc = char.ToLower(s1[ptr1]).CompareTo(char.ToLower(s2[ptr2]));
	                         } 
	                         else 
	                         {
	                              rc = s1[ptr1].CompareTo(s2[ptr2]);
	                         }
	                         if(rc != 0) return rc;
	                    } 
	                    else 
	                    {
	                         if(!s1Letter && s2Letter) return -1;
	                         if(s1Letter && !s2Letter) return 1;
	                    }
	               }      
	                    // both digits
	               else if (s1Digit && s2Digit)  
	               {
	                    // CompareNum moves both pointers to the last digit of their runs, so the
	                    // ptr++ below moves past the whole number.
	                    rc = CompareNum(s1, ref ptr1, s2, ref ptr2);
	                    if(rc != 0) return rc;
	               } 
	                    
	                    // one is not a digit
	               else 
	               { 
	                    // A digit sorts before a non-digit at the same position.
	                    if(s1Digit)  return -1;
	                    if(s2Digit)  return 1;
	               }
	                    
	               ptr1++;
	               ptr2++;
			
	               // reach the end ?
	               if(ptr1 >= s1.Length && ptr2 >= s2.Length) return 0;
	               // When s1 runs out while s2 still has characters, the shorter s1 sorts first.
	               // If s2 runs out first, the loop exits and 1 is returned.
	               if(ptr1 >= s1.Length) return -1;
	          } while(ptr2 < s2.Length);
	          return 1;
	     }

	     /// <summary>
	     /// Compares numbers by length without leading zeros, then digit by digit. For example, "2"
	     /// has one significant digit and "10" has two, so 2 sorts before 10.
	     /// </summary>
	     private static int CompareNum(string s1, ref int i1, string s2, ref int i2) 
	     {
	          int nzStart1 = i1, end1 = i1;  // pointers into s1
	          int nzStart2 = i2, end2 = i2;  // pointers into s2

	          ScanNumEnd(s1, i1, ref end1, ref nzStart1);
	          ScanNumEnd(s2, i2, ref end2, ref nzStart2);
	          int start1 = i1, start2 = i2;
	          i1 = end1 - 1; 
	          i2 = end2 - 1;
			
	          int nzLength1 = end1 - nzStart1;
	          int nzLength2 = end2 - nzStart2;

	          if(nzLength1 < nzLength2) 
	               return -1;

	          if(nzLength1 > nzLength2) 
	               return 1;

	          // compare first non-zero digit  
	          for(int j1 = nzStart1, j2 = nzStart2; j1 <= i1; j1++, j2++) 
	          {
	               // Both significant parts have the same length, so comparing them char by char
	               // gives numeric order.
	               int rc = s1[j1].CompareTo(s2[j2]);
	               if(rc != 0) 
	                    return rc;
	          }

	          int diff1, diff2;
	          diff1 = end1 - start1;
	          diff2 = end2 - start2;
	          // The values are equal, so the run with more leading zeros sorts first. For example,
	          // "007" comes before "07".
	          if(diff1 == diff2)  return 0;
	          if(diff1 > diff2)   return -1;
	          return 1;
	     }

	     private static void ScanNumEnd(string s, int start, ref int end, 
	          ref int nzStart) 
	     {
	          // nzStart advances past each leading '0'. For an all-zero run such as "00" it ends
	          // equal to end, giving a significant length of 0.
	          nzStart = start;
	          end = start;
	          bool countZeros = true;
	          while(char.IsDigit(s, end)) 
	          {
	               if(countZeros && s[end].Equals('0')) 
	                    nzStart++;
	               else 
	                    countZeros = false;
	               end++;
	               if(end >= s.Length) break;
	          }
	     }
	}
}
