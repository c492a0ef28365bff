/*
 * Defines two WPF attached behaviors. The first stores a dependency property on an element; when
 * Enter is pressed there, it pushes that property's binding back to its source and selects the
 * text of the TextBox that got the key. The second, when set to true on a TextBox, selects all
 * text whenever the box gains keyboard focus, including focus from a mouse click. Each behavior
 * attaches or detaches its event handlers from its property-changed callback, so the handlers are
 * hooked only while the property is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;

namespace Numerics
{
   static class TextBoxBehaviors
   {
      public static readonly DependencyProperty UpdatePropertySourceWhenEnterPressedProperty;
      public static readonly DependencyProperty SelectTextOnFocusProperty;
      
      static TextBoxBehaviors()
      {
         // The first property's value is itself a DependencyProperty naming which bound property
         // of the element to update; its default of null means no handler is attached.
         UpdatePropertySourceWhenEnterPressedProperty = DependencyProperty.RegisterAttached("UpdatePropertySourceWhenEnterPressed", typeof(DependencyProperty), typeof(TextBoxBehaviors), new PropertyMetadata(null, new PropertyChangedCallback(OnUpdatePropertySourceWhenEnterPressedChanged)));
         SelectTextOnFocusProperty = DependencyProperty.RegisterAttached("SelectTextOnFocus", typeof(Boolean), typeof(TextBoxBehaviors), new PropertyMetadata(false, new PropertyChangedCallback(OnSelectTextOnFocusChanged)));
      }
      
      public static void SetUpdatePropertySourceWhenEnterPressed(DependencyObject dp, DependencyProperty value)
      {
         dp.SetValue(UpdatePropertySourceWhenEnterPressedProperty, value);
      }
      
      public static DependencyProperty GetUpdatePropertySourceWhenEnterPressed(DependencyObject dp)
      {
         return (DependencyProperty) dp.GetValue(UpdatePropertySourceWhenEnterPressedProperty);
      }

      private static void OnUpdatePropertySourceWhenEnterPressedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
      {
         UIElement element = dependencyObject as UIElement;

         if (element == null)
         {
            return ;
         }

         // Removing before adding keeps a single PreviewKeyDown subscription when the value
         // changes from one property to another. Removing with a new delegate works because
         // delegates to the same static method compare equal.
         if (e.OldValue != null)
         {
            element.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
         }

         if (e.NewValue != null)
         {
            element.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
         }
      }

      private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Return)
         {
            // sender is the element that carries the attached property, because the handler was
            // hooked on that element; e.Source may be a focused TextBox inside it, which comes
            // from OriginalSource too.
            DoUpdateSource(sender);
                  
            TextBox textBox = e.OriginalSource as TextBox;

            if (textBox != null)
            {
               textBox.SelectAll();
            }
         }
      }

      /// <summary>
      /// Reads which property to push from the same element that raised the key event. Nothing
      /// happens if no property is set, the element isn't a UIElement, or that property has no
      /// binding.
      /// </summary>
      private static void DoUpdateSource(object source)
      {
         DependencyProperty property = GetUpdatePropertySourceWhenEnterPressed(source as DependencyObject);

         if (property == null)
         {
            return ;
         }

         UIElement element = source as UIElement;

         if (element == null)
         {
            return ;
         }
         
         BindingExpression binding = BindingOperations.GetBindingExpression(element, property);
         if (binding != null)
         {
            binding.UpdateSource();
         }
      }
      
      
      private static void OnSelectTextOnFocusChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
      {
         if (dependencyObject is TextBox)
         {
            TextBox textBox = dependencyObject as TextBox;

            // A value that isn't a Boolean counts as false, so it detaches the handlers.
            if (e.NewValue as Boolean? ?? default(Boolean))
            {
               textBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus);
               textBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
            }
            else
            {
               textBox.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus);
               textBox.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
            }
         }
      }
      
      /// <summary>
      /// A click on an unfocused TextBox focuses it in code and marks the event handled. The box
      /// then doesn't process the click itself, so the caret isn't placed over the selection that
      /// OnGotKeyboardFocus makes. Once the box has focus, clicks pass through normally.
      /// </summary>
      private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         DependencyObject ancestor = FindAncestorTextBox(e.OriginalSource);

         if (ancestor == null)
         {
            return ;
         }
    
         TextBox textBox = (TextBox) ancestor;

         if (!textBox.IsKeyboardFocusWithin)
         {
            textBox.Focus();
            e.Handled = true;
         }
      }

      /// <summary>
      /// Walks up the visual tree from the clicked element to the nearest TextBox, counting the
      /// element itself. Returns null when the start isn't a UIElement or no TextBox is found.
      /// </summary>
      private static DependencyObject FindAncestorTextBox(object source)
      {
         DependencyObject current = source as UIElement;

         while (current != null && !(current is TextBox))
         {
            current = VisualTreeHelper.GetParent(current);
         }
   
         return current;
      }

      private static void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         TextBox textBox = e.OriginalSource as TextBox;

         if (textBox != null)
         {
            textBox.SelectAll();
         }
      }
      
      
      /// <summary>
      /// These attributes show SelectTextOnFocus in designers only on TextBox elements, not on
      /// their descendants.
      /// </summary>
      [AttachedPropertyBrowsableForType(typeof(TextBox))]
      [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
      public static Boolean GetSelectTextOnFocus(DependencyObject @object)
      {
         return (Boolean) @object.GetValue(SelectTextOnFocusProperty);
      }

      public static void SetSelectTextOnFocus(DependencyObject @object, Boolean value)
      {
         @object.SetValue(SelectTextOnFocusProperty, value);
      }
   }
}
